/// <summary>
/// Holds two settable strings, First and Second, with no checks.
/// </summary>
internal class StringPair
{
    public string First { get; set; }
    public string Second { get; set; }
}
