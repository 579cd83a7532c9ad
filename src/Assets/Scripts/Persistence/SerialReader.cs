/*
 * Reads values back from the stream in the order they were written; each SerializeInline ignores
 * its argument and returns the next value read.
 */
using System.IO;
using System.Text;

public class SerialReader : Serializer
{
    readonly BinaryReader reader;

    public SerialReader(Stream stream)
    {
        // UTF8 matches the writer, so strings decode the same; leaveOpen keeps the stream the
        // caller's to close.
        reader = new BinaryReader(stream, Encoding.UTF8, true);
    }

    public override bool IsReading { get { return true; } }

    public override int SerializeInline(int value)
    {
        return reader.ReadInt32();
    }

    public override float SerializeInline(float value)
    {
        return reader.ReadSingle();
    }

    public override long SerializeInline(long value)
    {
        return reader.ReadInt64();
    }

    public override short SerializeInline(short value)
    {
        return reader.ReadInt16();
    }

    public override bool SerializeInline(bool value)
    {
        return reader.ReadBoolean();
    }

    public override string SerializeInline(string value)
    {
        return reader.ReadString();
    }
}
