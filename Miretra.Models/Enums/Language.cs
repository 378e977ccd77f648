namespace Miretra.Models.Enums
{
    /// <summary>
    /// App language; its name in lower case is sent as the "language" header.
    /// </summary>
    public enum Language
    {
        English,
        /// <summary>
        /// The Arabic names share 1. ToString may return any of them, so the lower-cased header
        /// follows that name.
        /// </summary>
        Ar,
        AR = Ar,
        ar = Ar,
        Arabic = Ar,
        NativeAr = Ar
    }
}
