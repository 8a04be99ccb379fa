/// <summary>
/// The version of the build, shown on the profile screen.
/// </summary>
public static class CurrentBundleVersion
{
    public const string Version = "1.0";
}
