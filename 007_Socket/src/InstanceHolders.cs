/// <summary>
/// Declares thirty-four sealed classes, each with only one static field typed as the class itself;
/// nothing in these classes assigns the field, so each starts at its default of null.
/// </summary>
internal sealed class InstanceHolder01
{
	/// <summary>
	/// Internal here while some holders use public, but every holder class is internal, so either
	/// field is reachable only from inside the same assembly.
	/// </summary>
	internal static InstanceHolder01 Instance;
}
internal sealed class InstanceHolder02
{
	public static InstanceHolder02 Instance;
}
internal sealed class InstanceHolder03
{
	public static InstanceHolder03 Instance;
}
internal sealed class InstanceHolder04
{
	internal static InstanceHolder04 Instance;
}
internal sealed class InstanceHolder05
{
	internal static InstanceHolder05 Instance;
}
internal sealed class InstanceHolder06
{
	internal static InstanceHolder06 Instance;
}
internal sealed class InstanceHolder07
{
	internal static InstanceHolder07 Instance;
}
internal sealed class InstanceHolder08
{
	internal static InstanceHolder08 Instance;
}
internal sealed class InstanceHolder09
{
	internal static InstanceHolder09 Instance;
}
internal sealed class InstanceHolder10
{
	public static InstanceHolder10 Instance;
}
internal sealed class InstanceHolder11
{
	public static InstanceHolder11 Instance;
}
internal sealed class InstanceHolder12
{
	public static InstanceHolder12 Instance;
}
internal sealed class InstanceHolder13
{
	public static InstanceHolder13 Instance;
}
internal sealed class InstanceHolder14
{
	public static InstanceHolder14 Instance;
}
internal sealed class InstanceHolder15
{
	public static InstanceHolder15 Instance;
}
internal sealed class InstanceHolder16
{
	internal static InstanceHolder16 Instance;
}
internal sealed class InstanceHolder17
{
	public static InstanceHolder17 Instance;
}
internal sealed class InstanceHolder18
{
	internal static InstanceHolder18 Instance;
}
internal sealed class InstanceHolder19
{
	public static InstanceHolder19 Instance;
}
internal sealed class InstanceHolder20
{
	internal static InstanceHolder20 Instance;
}
internal sealed class InstanceHolder21
{
	internal static InstanceHolder21 Instance;
}
internal sealed class InstanceHolder22
{
	public static InstanceHolder22 Instance;
}
internal sealed class InstanceHolder23
{
	public static InstanceHolder23 Instance;
}
internal sealed class InstanceHolder24
{
	internal static InstanceHolder24 Instance;
}
internal sealed class InstanceHolder25
{
	public static InstanceHolder25 Instance;
}
internal sealed class InstanceHolder26
{
	public static InstanceHolder26 Instance;
}
internal sealed class InstanceHolder27
{
	public static InstanceHolder27 Instance;
}
internal sealed class InstanceHolder28
{
	internal static InstanceHolder28 Instance;
}
internal sealed class InstanceHolder29
{
	internal static InstanceHolder29 Instance;
}
internal sealed class InstanceHolder30
{
	internal static InstanceHolder30 Instance;
}
internal sealed class InstanceHolder31
{
	public static InstanceHolder31 Instance;
}
internal sealed class InstanceHolder32
{
	internal static InstanceHolder32 Instance;
}
internal sealed class InstanceHolder33
{
	public static InstanceHolder33 Instance;
}
internal sealed class InstanceHolder34
{
	public static InstanceHolder34 Instance;
}
