/*
 * Writes each value to the stream in binary and hands it back unchanged, so shared Serialize code
 * runs the same way when saving and loading.
 */
using System.IO;
using System.Text;

public class SerialWriter : Serializer
{
    readonly BinaryWriter writer;

    public SerialWriter(Stream stream)
    {
        // UTF8 matches the reader's encoding; leaveOpen keeps the stream the caller's to close.
        writer = new BinaryWriter(stream, Encoding.UTF8, true);
    }

    public override bool IsReading { get { return false; } }

    public override int SerializeInline(int value)
    {
        writer.Write(value);
        return value;
    }

    public override float SerializeInline(float value)
    {
        writer.Write(value);
        return value;
    }

    public override long SerializeInline(long value)
    {
        writer.Write(value);
        return value;
    }

    public override short SerializeInline(short value)
    {
        writer.Write(value);
        return value;
    }

    public override bool SerializeInline(bool value)
    {
        writer.Write(value);
        return value;
    }

    public override string SerializeInline(string value)
    {
        // BinaryWriter rejects a null string, so null is written as "" and loads back as "", while
        // the caller still gets null here.
        writer.Write(value ?? "");
        return value;
    }
}
