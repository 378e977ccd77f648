using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Miretra.Shared.Classes
{
    /// <summary>
    /// This Dynamic contract resolver class allows you to leave specified Properties out of serialization
    /// </summary>
    public class DynamicContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// These are JSON property names after any renaming. They are matched case-sensitively.
        /// </summary>
        private readonly string[] props;

        /// <summary>
        /// Called with no arguments, it excludes nothing. Contracts are cached per resolver
        /// instance, so each exclusion set needs its own instance.
        /// </summary>
        public DynamicContractResolver(params string[] prop)
        {
            this.props = prop;
        }

        /// <summary>
        /// CreateProperties method provides a list of properties to serialize.
        /// </summary>
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            //get list of Properties
            return base.CreateProperties(type, memberSerialization).Where(p => !this.props.Contains(p.PropertyName)).ToList(); //If property name is present in props, It will ignore those properties
        }
    }
}
