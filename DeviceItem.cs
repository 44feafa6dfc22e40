/// <summary>
/// Holds an immutable pair of primary and secondary keys, with equality and hashing over both so
/// items can act as dictionary or set keys.
/// </summary>
internal sealed class DeviceItem : System.IEquatable<DeviceItem> {
    private readonly PrimaryKey primaryKey;
    private readonly SecondaryKey secondaryKey;
    public DeviceItem(SecondaryKey second) {
        // An item built from the secondary key alone matches a two-argument item whose primary key
        // is default(PrimaryKey).
        primaryKey = default(PrimaryKey);
        secondaryKey = second;
    }
    public DeviceItem(PrimaryKey first, SecondaryKey second) {
        primaryKey = first;
        secondaryKey = second;
    }
    public PrimaryKey First() {
        return primaryKey;
    }
    public SecondaryKey Second() {
        return secondaryKey;
    }
    public bool Equals(DeviceItem other) {
        if (other == null) {
            return false;
        }
        if ((object)this == (object)other) {
            return true;
        }
        return Second() == other.Second() && First() == other.First();
    }
    public override bool Equals(object other) {
        if (other == null) {
            return false;
        }
        if ((object)this == other) {
            return true;
        }
        return other.GetType() == GetType() && Equals((DeviceItem)other);
    }
    public override int GetHashCode() {
        // Each key is narrowed to a byte first; for Second 2 and First 5 the hash is 2*397 ^ 5 =
        // 799.
        return (byte)Second() * 397 ^ (byte)First();
    }
}
