using System;

public abstract class Serializer
{
    // The save's format version: Persistence writes it first and a reader takes it from the save.
    public int Version = Persistence.SerialVersion;

    public abstract bool IsReading { get; }

    public bool IsWriting { get { return !IsReading; } }

    // Writes the value, or reads it into `value`; true when reading.
    public bool Serialize(ref int value)
    {
        value = SerializeInline(value);
        return IsReading;
    }

    public bool Serialize(ref float value)
    {
        value = SerializeInline(value);
        return IsReading;
    }

    public bool Serialize(ref string value)
    {
        value = SerializeInline(value);
        return IsReading;
    }

    public bool Serialize(ref DateTime value)
    {
        value = new DateTime(SerializeInline(value.Ticks));
        return IsReading;
    }

    public bool Serialize(ref TimeSpan value)
    {
        value = new TimeSpan(SerializeInline(value.Ticks));
        return IsReading;
    }

    // Writes the value and returns it, or returns the value read (the argument is then ignored).
    public abstract int SerializeInline(int value);

    public abstract float SerializeInline(float value);

    public abstract long SerializeInline(long value);

    public abstract short SerializeInline(short value);

    public abstract bool SerializeInline(bool value);

    // A null string is written as "".
    public abstract string SerializeInline(string value);
}
