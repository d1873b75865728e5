using System;
using System.IO;

/// <summary>
/// The reader of the assembly's hidden tables (ConstantTable, ResourceStrings). The hidden data is
/// not decoded here, so every read of it stops with NotSupportedException.
/// </summary>
internal static class HiddenData
{
    internal static MemoryStream Decode(Stream stream)
    {
        throw new NotSupportedException("The hidden data of this assembly is not decoded here.");
    }
}
