// Stand-in for Microsoft SQL Server: reading the typed parameter values of TDS requests and writing TDS tokens.
using System.Buffers.Binary;
using System.Globalization;
using System.Text;

namespace SqlServerStandIn;

public sealed class TdsReader(byte[] data)
{
    public int Position { get; private set; }

    public int Remaining => data.Length - Position;

    public void Skip(int count) => Position += count;

    public byte Byte() => data[Position++];

    public ushort UInt16() => BinaryPrimitives.ReadUInt16LittleEndian(Take(2));

    public uint UInt32() => BinaryPrimitives.ReadUInt32LittleEndian(Take(4));

    public string BVarChar() => Encoding.Unicode.GetString(Take(Byte() * 2));

    private ReadOnlySpan<byte> Take(int count)
    {
        Position += count;
        return data.AsSpan(Position - count, count);
    }

    /// <summary>A parameter's TYPE_INFO and value: INTN, BITN, FLTN, DATETIMN, DATETIME2N, (N)VARCHAR, VARBINARY.</summary>
    public object? TypedValue()
    {
        var type = Byte();
        switch (type)
        {
            case 0x26 or 0x68 or 0x6D or 0x6F:
            {
                Byte();
                var value = Take(Byte());
                return value.Length == 0 ? null : type switch
                {
                    0x26 => value.Length switch
                    {
                        1 => value[0],
                        2 => BinaryPrimitives.ReadInt16LittleEndian(value),
                        4 => BinaryPrimitives.ReadInt32LittleEndian(value),
                        _ => BinaryPrimitives.ReadInt64LittleEndian(value)
                    },
                    0x68 => value[0] != 0,
                    0x6D => value.Length == 4 ? BinaryPrimitives.ReadSingleLittleEndian(value) : BinaryPrimitives.ReadDoubleLittleEndian(value),
                    _ => value.Length == 4
                        ? new DateTime(1900, 1, 1).AddDays(BinaryPrimitives.ReadUInt16LittleEndian(value)).AddMinutes(BinaryPrimitives.ReadUInt16LittleEndian(value[2..]))
                        : new DateTime(1900, 1, 1).AddDays(BinaryPrimitives.ReadInt32LittleEndian(value)).AddMilliseconds(BinaryPrimitives.ReadUInt32LittleEndian(value[4..]) * 10 / 3.0)
                };
            }
            case 0x2A:
            {
                var scale = Byte();
                var value = Take(Byte());
                if (value.Length == 0)
                {
                    return null;
                }

                var time = 0L;
                for (var i = value.Length - 4; i >= 0; i--)
                {
                    time = time * 256 + value[i];
                }

                var days = value[^3] | value[^2] << 8 | value[^1] << 16;
                return DateTime.MinValue.AddDays(days).AddTicks(time * (long)Math.Pow(10, 7 - scale));
            }
            case 0xE7 or 0xA7 or 0xEF or 0xAF or 0xA5 or 0xAD:
            {
                var maxLength = UInt16();
                var binary = type is 0xA5 or 0xAD;
                if (!binary)
                {
                    // The collation is skipped and VARCHAR text is always read as Latin-1, where
                    // real SQL Server uses the collation's code page.
                    Skip(5);
                }

                var bytes = maxLength == 0xFFFF ? Plp() : UInt16() is var length && length == 0xFFFF ? null : Take(length).ToArray();
                return bytes == null || binary ? bytes
                    : type is 0xE7 or 0xEF ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes);
            }
            default:
                // Other types, such as decimal or uniqueidentifier, throw here and reach the
                // client as a SqlException; real SQL Server accepts them.
                throw new NotSupportedException($"TDS parameter type 0x{type:X2} is not supported by the stand-in.");
        }
    }

    private byte[]? Plp()
    {
        if (BinaryPrimitives.ReadUInt64LittleEndian(Take(8)) == ulong.MaxValue)
        {
            return null;
        }

        var bytes = new MemoryStream();
        for (var chunk = UInt32(); chunk > 0; chunk = UInt32())
        {
            bytes.Write(Take((int)chunk));
        }

        return bytes.ToArray();
    }
}

public sealed class TdsWriter
{
    private readonly MemoryStream _data = new();

    public int Length => (int)_data.Length;

    public byte[] ToArray() => _data.ToArray();

    public TdsWriter Byte(byte value)
    {
        _data.WriteByte(value);
        return this;
    }

    public TdsWriter Bytes(ReadOnlySpan<byte> value)
    {
        _data.Write(value);
        return this;
    }

    public TdsWriter UInt16(ushort value)
    {
        Span<byte> b = stackalloc byte[2];
        BinaryPrimitives.WriteUInt16LittleEndian(b, value);
        return Bytes(b);
    }

    public TdsWriter UInt32(uint value)
    {
        Span<byte> b = stackalloc byte[4];
        BinaryPrimitives.WriteUInt32LittleEndian(b, value);
        return Bytes(b);
    }

    public TdsWriter UInt64(ulong value)
    {
        Span<byte> b = stackalloc byte[8];
        BinaryPrimitives.WriteUInt64LittleEndian(b, value);
        return Bytes(b);
    }

    public TdsWriter BVarChar(string value) => Byte((byte)value.Length).Bytes(Encoding.Unicode.GetBytes(value));

    public TdsWriter UsVarChar(string value) => UInt16((ushort)value.Length).Bytes(Encoding.Unicode.GetBytes(value));

    public void EnvChange(byte type, string value)
    {
        var change = new TdsWriter().Byte(type).BVarChar(value).Byte(0);
        Byte(0xE3).UInt16((ushort)change.Length).Bytes(change.ToArray());
    }

    public void Done(byte token, ushort status, ushort command, long count) => Byte(token).UInt16(status).UInt16(command).UInt64((ulong)count);

    public void ColumnMetadata(List<ResultColumn> columns, byte[] collation)
    {
        Byte(0x81).UInt16((ushort)columns.Count);
        foreach (var column in columns)
        {
            UInt32(0).UInt16(column.Nullable ? (ushort)0x01 : (ushort)0x00);
            // VarBinary columns are always declared as varbinary(max), whatever their size; real
            // SQL Server declares a varbinary(n) column with its own length.
            _ = column.Type switch
            {
                ColumnType.VarBinary => Byte(0xA5).UInt16(0xFFFF),
                ColumnType.NVarChar => Byte(0xE7).UInt16(IsMax(column) ? (ushort)0xFFFF : (ushort)(column.Size * 2)).Bytes(collation),
                // a column that takes no NULL has the fixed-length type, as SqlClient expects
                _ when !column.Nullable => Byte(FixedTypes[column.Type]),
                _ => Byte(column.Type switch { ColumnType.Bit => 0x68, ColumnType.Float => 0x6D, ColumnType.DateTime => 0x6F, _ => 0x26 })
                    .Byte((byte)FixedLength(column.Type))
            };
            BVarChar(column.Name);
        }
    }

    private static readonly Dictionary<ColumnType, byte> FixedTypes = new()
    {
        [ColumnType.TinyInt] = 0x30, [ColumnType.SmallInt] = 0x34, [ColumnType.Int] = 0x38, [ColumnType.BigInt] = 0x7F,
        [ColumnType.Bit] = 0x32, [ColumnType.Float] = 0x3E, [ColumnType.DateTime] = 0x3D
    };

    private static int FixedLength(ColumnType type) => type switch
    {
        ColumnType.TinyInt or ColumnType.Bit => 1,
        ColumnType.SmallInt => 2,
        ColumnType.Int => 4,
        _ => 8
    };

    private static bool IsMax(ResultColumn column) => column.Size is <= 0 or > 4000;

    public void Row(List<ResultColumn> columns, object?[] row)
    {
        Byte(0xD1);
        for (var i = 0; i < columns.Count; i++)
        {
            var column = columns[i];
            var value = row[i];
            switch (column.Type)
            {
                case ColumnType.NVarChar:
                    var text = value == null ? null : Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture)!);
                    if (IsMax(column))
                    {
                        Plp(text);
                    }
                    else if (text == null)
                    {
                        UInt16(0xFFFF);
                    }
                    else
                    {
                        UInt16((ushort)text.Length).Bytes(text);
                    }

                    break;
                case ColumnType.VarBinary:
                    Plp(value as byte[] ?? (value == null ? null : Encoding.UTF8.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture)!)));
                    break;
                default:
                    if (value == null)
                    {
                        Byte(0);
                        break;
                    }

                    if (column.Nullable)
                    {
                        Byte((byte)FixedLength(column.Type));
                    }

                    if (column.Type == ColumnType.Float)
                    {
                        UInt64(BitConverter.DoubleToUInt64Bits(Convert.ToDouble(value, CultureInfo.InvariantCulture)));
                    }
                    else if (column.Type == ColumnType.DateTime)
                    {
                        var date = value as DateTime? ?? DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture)!, CultureInfo.InvariantCulture);
                        UInt32((uint)(date.Date - new DateTime(1900, 1, 1)).Days).UInt32((uint)Math.Round(date.TimeOfDay.TotalMilliseconds * 3 / 10));
                    }
                    else
                    {
                        var number = Convert.ToInt64(value, CultureInfo.InvariantCulture);
                        _ = FixedLength(column.Type) switch
                        {
                            1 => Byte((byte)(column.Type == ColumnType.Bit ? (number != 0 ? 1 : 0) : number)),
                            2 => UInt16((ushort)number),
                            4 => UInt32((uint)number),
                            _ => UInt64((ulong)number)
                        };
                    }

                    break;
            }
        }
    }

    private void Plp(byte[]? value)
    {
        if (value == null)
        {
            UInt64(ulong.MaxValue);
            return;
        }

        UInt64((ulong)value.Length);
        if (value.Length > 0)
        {
            UInt32((uint)value.Length).Bytes(value);
        }

        UInt32(0);
    }
}
