/*
 * Holds the GUID strings used to identify the package, command set and tool window, plus the
 * command-set GUID parsed once into a Guid value.
 */
using System;

namespace Sharp.UnusedReferences
{
    static class GuidList
    {
        public const string guidTWToolbarPkgString = "69da9ebd-9c68-46e6-84fe-3f0d406313de";
        public static readonly Guid guidUnusedReferencesCmdSet = new Guid(guidUnusedReferencesCmdSetString);
        public const string guidUnusedReferencesCmdSetString = "e205ed5c-4180-4e05-8963-fff9c1275560";
        public const string guidToolWindowPersistanceString = "e07925a5-0483-4e87-90cc-3464697d8504";
    };
}
