/*
 * Parses a dotted version string into integers and compares two versions part by part, padding the
 * shorter one with zeros.
 */
using System;

/// <summary>
/// A dotted version number such as 1.2.10, compared part by part as numbers.
/// </summary>
public class ApplicationVersion
{
    private readonly int[] _parts;

    public ApplicationVersion(string version)
    {
        var parts = version.Split(new[] {'.'}, StringSplitOptions.RemoveEmptyEntries);
        _parts = new int[parts.Length];
        for (var i = 0; i < parts.Length; i++)
        {
            // A part that is not a number is left as 0, and empty parts are skipped, so "1..2"
            // reads as 1.2.
            int.TryParse(parts[i], out _parts[i]);
        }
    }

    public bool IsGreater(ApplicationVersion other)
    {
        var length = Math.Max(_parts.Length, other._parts.Length);
        for (var i = 0; i < length; i++)
        {
            var mine = i < _parts.Length ? _parts[i] : 0;
            var theirs = i < other._parts.Length ? other._parts[i] : 0;
            if (mine != theirs)
            {
                return mine > theirs;
            }
        }

        // Equal versions, such as 1.2 and 1.2.0, are not greater.
        return false;
    }

    public override string ToString()
    {
        return string.Join(".", _parts);
    }
}
