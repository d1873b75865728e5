using System;
using System.IO;
using System.Reflection;

internal class ConstantTable
{
    private delegate string ResourceNameProvider();

    private sealed class ConstantData
    {
        private static readonly ResourceNameProvider resourceNameProvider = GetResourceName;

        public static readonly ConstantData Instance = new ConstantData();

        internal int[] intValues;

        internal long[] longValues;

        internal float[] floatValues;

        internal double[] doubleValues;

        private ConstantData()
        {
            MemoryStream stream = HiddenData.Decode(typeof(ConstantData).GetTypeInfo().Assembly.GetManifestResourceStream(resourceNameProvider()));
            Load(stream);
        }

        private void Load(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);

            int count = reader.ReadInt32() ^ 151200200;
            if (count > 0)
            {
                intValues = new int[count];
                while (--count >= 0)
                {
                    intValues[count] = reader.ReadInt32() ^ 1363428549;
                }
            }

            count = reader.ReadInt32() ^ 925251325;
            if (count > 0)
            {
                longValues = new long[count];
                while (--count >= 0)
                {
                    longValues[count] = reader.ReadInt64() ^ 1683527534;
                }
            }

            count = reader.ReadInt32() ^ 1224185701;
            if (count > 0)
            {
                floatValues = new float[count];
                while (--count >= 0)
                {
                    floatValues[count] = reader.ReadSingle();
                }
            }

            count = reader.ReadInt32() ^ 1095751419;
            if (count > 0)
            {
                doubleValues = new double[count];
                while (--count >= 0)
                {
                    doubleValues[count] = reader.ReadDouble();
                }
            }
        }

        internal static Array ReadArray(MemoryStream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            string typeName = reader.ReadString();
            int count = reader.ReadInt32() ^ 2046588884;
            byte typeCode = reader.ReadByte();
            Type elementType = Type.GetType(typeName, true);
            if (typeCode == 1)
            {
                byte[] bytes = new byte[count];
                reader.Read(bytes, 0, count);
                return bytes;
            }
            if (typeCode == 2)
            {
                return reader.ReadChars(count);
            }
            Array array = Array.CreateInstance(elementType, count);
            ReadElements(typeCode, array, count, reader);
            return array;
        }

        private static void ReadElements(byte typeCode, Array array, int count, BinaryReader reader)
        {
            for (int index = 0; index < count; index++)
            {
                object value;
                switch (typeCode)
                {
                    case 3:
                        value = reader.ReadBoolean();
                        break;
                    case 4:
                        value = reader.ReadDouble();
                        break;
                    case 5:
                        value = reader.ReadInt16();
                        break;
                    case 6:
                        value = reader.ReadInt32();
                        break;
                    case 7:
                        value = reader.ReadInt64();
                        break;
                    case 8:
                        value = reader.ReadSByte();
                        break;
                    case 9:
                        value = reader.ReadSingle();
                        break;
                    case 10:
                        value = reader.ReadUInt16();
                        break;
                    case 11:
                        value = reader.ReadUInt32();
                        break;
                    case 12:
                        value = reader.ReadUInt64();
                        break;
                    case 13:
                        value = reader.ReadDecimal();
                        break;
                    default:
                        throw new InvalidOperationException();
                }
                array.SetValue(value, index);
            }
        }
    }

    public static int GetInt(int index)
    {
        return ConstantData.Instance.intValues[index];
    }

    public static long GetLong(int index)
    {
        return ConstantData.Instance.longValues[index];
    }

    public static float GetFloat(int index)
    {
        return ConstantData.Instance.floatValues[index];
    }

    public static double GetDouble(int index)
    {
        return ConstantData.Instance.doubleValues[index];
    }

    public static Array LoadArray(byte[] data)
    {
        using (MemoryStream stream = HiddenData.Decode(new MemoryStream(data)))
        {
            return ConstantData.ReadArray(stream);
        }
    }

    public static string GetResourceName()
    {
        char[] chars = "öêõð".ToCharArray();
        for (int i = chars.Length - 1; i >= 0; i--)
        {
            chars[i] = (char)(chars[i] ^ 130);
        }
        return new string(chars);
    }
}
