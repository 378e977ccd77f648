using Xunit;

namespace Miretra.Tests
{
    /// <summary>
    /// Tests that use SimpleIoc.Default (one container for the process) run one at a time.
    /// </summary>
    [CollectionDefinition("SimpleIoc", DisableParallelization = true)]
    public class SimpleIocCollection
    {
    }
}
