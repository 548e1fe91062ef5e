using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

namespace ServerSync
{
    internal class ConfigurationManagerAttributes
    { //Known extra fields supported by ConfigurationManager.
        /// <summary>
        /// ConfigurationManager reads this by name, and UsedImplicitly stops it being flagged as
        /// unused.
        /// </summary>
        [UsedImplicitly] public bool? ReadOnly = false;
    }
}
