internal static class Module1
{
    private static void Main()
    {
    }
}
