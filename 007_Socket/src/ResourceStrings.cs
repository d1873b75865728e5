using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class ResourceStrings
{
    private delegate string ResourceNameProvider(int key);

    private sealed class StringTable
    {
        private static readonly ResourceNameProvider resourceNameProvider = XorTransform;

        public static readonly StringTable Instance = new StringTable();

        private readonly Dictionary<int, string> entries;

        private StringTable()
        {
            MemoryStream stream = HiddenData.Decode(typeof(StringTable).GetTypeInfo().Assembly.GetManifestResourceStream(resourceNameProvider(0)));
            long length = stream.Length;
            BinaryReader reader = new BinaryReader(stream);
            entries = new Dictionary<int, string>();
            while (stream.Position < length)
            {
                entries.Add(((int)stream.Position + 1) ^ 4841, reader.ReadString());
            }
        }

        public string GetEntry(int id)
        {
            return entries[id];
        }
    }

    public static string GetString(int id)
    {
        return StringTable.Instance.GetEntry(id);
    }

    public static string XorTransform(int key)
    {
        char[] chars = "èöòýÖ".ToCharArray();
        for (int i = chars.Length - 1; i >= 0; i--)
        {
            chars[i] = (char)(chars[i] ^ 158 ^ key);
        }
        return new string(chars);
    }
}
