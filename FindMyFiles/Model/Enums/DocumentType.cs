/*
 * Serializable document categories, with Overview as the first and default value.
 */
using System;

namespace FindMyFiles.Model.Enums
{
    [Serializable]
    public enum DocumentType
    {
        Overview,
        All,
        Documents,
        Pictures,
        Music,
        Videos
    }
}
