using System.Text;
using System.Text.RegularExpressions;

namespace CA.Core;

/// <summary>
/// Provides a class for encapsulating version strings.
/// </summary>
public sealed class SoftwareVersion : IComparable
{
    /// <summary>
    /// Major and minor are required, while build and revision are optional. Each part is 1-9
    /// digits, so it always fits in an int. Everything after the last numeric part becomes info:
    /// "1.2.3-beta" gives 1.2.3 and "-beta", and "1.2.3.4.5" gives info ".5".
    /// </summary>
    private const string VersionRegExpText = @"^(?<major>\d{1,9})\.(?<minor>\d{1,9})(\.(?<build>\d{1,9}))?(\.(?<revision>\d{1,9}))?(?<info>.*)";

    /// <summary>
    /// A regular express to process version strings.
    /// </summary>
    private static readonly Regex VersionRegExp = new Regex(VersionRegExpText,
                                                                                RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase
                                                                                    | RegexOptions.CultureInvariant);

    /// <summary>
    /// Initialize a new instance of the SoftwareVersion class.
    /// </summary>
    /// <param name="versionText">The version number in string format.</param>
    public SoftwareVersion(string versionText)
    {
        // The raw text is kept for ToString and hashing. Null leaves Version null, so
        // IsVersionValid is false.
        this.versionText = versionText;
        if (versionText == null)
            return;

        var match = VersionRegExp.Match(versionText);
        // Text that does not match, such as "7" or "abc", leaves Version null. Comparisons then
        // fall back to text.
        if (match.Success)
        {
            var groups = match.Groups;
            var composedVersionTextBuilder = new StringBuilder();
            // A successful match always has major and minor, so the nesting only decides whether
            // build and revision are included.
            if (string.IsNullOrEmpty(groups["major"].Value) == false)
            {
                composedVersionTextBuilder.Append(groups["major"].Value);
                if (string.IsNullOrEmpty(groups["minor"].Value) == false)
                {
                    composedVersionTextBuilder.Append("." + groups["minor"].Value);
                    if (string.IsNullOrEmpty(groups["build"].Value) == false)
                    {
                        composedVersionTextBuilder.Append("." + groups["build"].Value);
                        if (string.IsNullOrEmpty(groups["revision"].Value) == false)
                            composedVersionTextBuilder.Append("." + groups["revision"].Value);
                    }
                }
            }


            if (string.IsNullOrEmpty(groups["info"].Value) == false)
                Info = groups["info"].Value;


            Version = new Version(composedVersionTextBuilder.ToString());
        }
    }

    /// <summary>
    /// Initialize a new instance of the SoftwareVersion class.
    /// </summary>
    /// <param name="major">The major version.</param>
    /// <param name="minor">The minor version.</param>
    /// <param name="build">The build version.</param>
    /// <param name="revision">The revision number.</param>
    /// <param name="infoText">Addition data to the version number.</param>
    public SoftwareVersion(string major, string minor, string build, string revision, string infoText)
    {
        // A part is used only if every earlier part is present. ("1","2",null,"4",null) gives
        // "1.2", and the revision is dropped.
        var composedVersionTextBuilder = new StringBuilder();
        if (major != null && !string.IsNullOrEmpty(major))
        {
            composedVersionTextBuilder.Append(major);
            if (minor != null && !string.IsNullOrEmpty(minor))
            {
                composedVersionTextBuilder.Append("." + minor);
                if (build != null && !string.IsNullOrEmpty(build))
                {
                    composedVersionTextBuilder.Append("." + build);
                    if (revision != null && !string.IsNullOrEmpty(revision))
                        composedVersionTextBuilder.Append("." + revision);
                }
            }
        }

        // Major and minor must both be numeric. Otherwise the Version constructor throws, for
        // example for "1" alone or an empty string.
        Version = new Version(composedVersionTextBuilder.ToString());

        if (infoText != null && !string.IsNullOrEmpty(infoText))
        {
            Info = infoText;
            composedVersionTextBuilder.Append(infoText);
        }

        // Info is appended with no separator: "1.2" with "-rc" gives "1.2-rc".
        versionText = composedVersionTextBuilder.ToString();
    }

    #region Properties

    public Version Version { get; }

    private readonly string versionText;

    public string Info { get; }

    public bool IsVersionValid => Version != null;

    #endregion

    /// <summary>
    /// Determines whether the two specified values are values equal.
    /// </summary>
    /// <param name="left">A Version.</param>
    /// <param name="right">A Version.</param>
    public static bool operator ==(SoftwareVersion left, SoftwareVersion right)
    {
        // Null equals only null. Otherwise equality follows CompareTo.
        return left is not null ? left.CompareTo(right) == 0 : right is null;

    }

    /// <summary>
    /// Determines whether the two specified values are not values equal.
    /// </summary>
    /// <param name="left">A Version.</param>
    /// <param name="right">A Version.</param>
    public static bool operator !=(SoftwareVersion left, SoftwareVersion right)
    {
        return !(left == right);
    }

    /// <summary>
    /// Determines whether a specified value is less than another specified value.
    /// </summary>
    /// <param name="left">A Version.</param>
    /// <param name="right">A Version.</param>
    public static bool operator <(SoftwareVersion left, SoftwareVersion right)
    {
        // Null sorts below any non-null version.
        return left is not null ? left.CompareTo(right) < 0 : right is not null;
    }

    /// <summary>
    /// Determines whether a specified value is greater than another specified value.
    /// </summary>
    /// <param name="left">A Version.</param>
    /// <param name="right">A Version.</param>
    public static bool operator >(SoftwareVersion left, SoftwareVersion right)
    {
        // Built on < and ==, so the null rules stay consistent across operators.
        return !(left < right) && !(left == right);
    }

    /// <summary>
    /// Determines whether a specified value is greater than or equal of equal to another specified value.
    /// </summary>
    /// <param name="left">A Version.</param>
    /// <param name="right">A Version.</param>
    public static bool operator >=(SoftwareVersion left, SoftwareVersion right)
    {
        return !(left < right);
    }

    /// <summary>
    /// Determines whether a specified value is less than or equal to another specified value.
    /// </summary>
    /// <param name="left">A Version.</param>
    /// <param name="right">A Version.</param>
    public static bool operator <=(SoftwareVersion left, SoftwareVersion right)
    {
        return (left < right) || (left == right);
    }

    /// <summary>
    /// Returns a string representation of the version.
    /// </summary>
    public override string ToString()
    {
        return versionText;
    }

    #region IComparable Members

    /// <summary>
    /// Compares the version with another SoftwareVersion instance.
    /// </summary>
    /// <param name="obj">A SoftwareVersion instance to compare.</param>
    public int CompareTo(object obj)
    {
        // Any object that is not a SoftwareVersion throws InvalidCastException.
        var right = (SoftwareVersion)obj;

        if (right is null)
            return 1;

        int result;
        // A parsed version sorts above an unparsed one. Two unparsed versions are compared by raw
        // text using the current culture.
        if (Version != null && right.Version != null)
            result = Version.CompareTo(right.Version);
        else if (Version == null && right.Version == null)
            return string.Compare(versionText,
                                  right.versionText,
                                  StringComparison.CurrentCulture);
        else if (Version != null)
            return 1;
        else
            return -1;

        // same base version, check build info
        if (result == 0)
        {
            // With equal numbers, a version with info sorts below one without: "1.2-beta" < "1.2".
            // Two infos compare as current-culture text.
            if (Info != null && right.Info != null)
                result = string.Compare(Info,
                                        right.Info,
                                        StringComparison.CurrentCulture);
            // same case, can only be 0 or -1
            else if (Info != null)
                return -1;
            else if (right.Info != null)
                return 1;
        }


        return result;
    }

    #endregion

    /// <summary>
    /// Determines whether the specified Object is equal to the current Version.
    /// </summary>
    /// <param name="obj">An Object to compare with this instance.</param>
    public override bool Equals(object obj)
    {
        // Kept consistent with CompareTo, so Equals agrees with ==.
        return obj is SoftwareVersion && CompareTo(obj) == 0;
    }

    /// <summary>
    /// Returns the hash code of the current Version.
    /// </summary>
    public override int GetHashCode()
    {
        // Agrees with Equals: "1.02" and "1.2" parse to the same Version, so they hash the same.
        return Version != null
            ? Version.GetHashCode() ^ (Info?.GetHashCode(StringComparison.CurrentCulture) ?? 0)
            : versionText?.GetHashCode(StringComparison.CurrentCulture) ?? 0;
    }
}
