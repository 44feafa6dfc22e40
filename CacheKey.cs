/*
 * Immutable key pairing a kind with a level and compared by value, so separately built keys with
 * the same pair match in hashed collections; the one-argument constructor uses the default kind.
 */
using System;

sealed class CacheKey : IEquatable<CacheKey>
{
    private readonly Kind kind;
    private readonly Level level;

    public CacheKey(Level level)
    {
        this.kind = default(Kind);
        this.level = level;
    }

    public CacheKey(Kind kind, Level level)
    {
        this.kind = kind;
        this.level = level;
    }

    public Kind Kind() { return this.kind; }

    public Level Level() { return this.level; }

    public bool Equals(CacheKey other)
    {
        if (other == null)
        {
            return false;
        }
        if (ReferenceEquals(this, other))
        {
            return true;
        }

        return Level() == other.Level() && Kind() == other.Kind();
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }
        if (ReferenceEquals(this, obj))
        {
            return true;
        }
        // The class is sealed, so this only turns away objects of other types.
        if (obj.GetType() != GetType())
        {
            return false;
        }
        return Equals((CacheKey)obj);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // Multiplying level by 397 keeps swapped pairs apart: level 1, kind 2 gives 397^2=399,
            // while level 2, kind 1 gives 794^1=795.
            return ((int)Level() * 397) ^ (int)Kind();
        }
    }
}
