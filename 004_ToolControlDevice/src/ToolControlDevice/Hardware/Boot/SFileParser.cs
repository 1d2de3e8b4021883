/*
 * Parses a Motorola S-record text file lazily into program records. Each S1, S2 or S3 line becomes
 * a byte array holding a four-byte address, least significant byte first, followed by that line's
 * data bytes. Other record types and lines shorter than four characters are skipped. A line not
 * starting with 'S', or one with a bad checksum, throws FormatException during enumeration. The
 * file opens on the first MoveNext and closes when enumeration ends or the enumerator is disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;


namespace ToolControlDevice.Hardware.Boot
{
    public static class SFileParser
    {
        public static IEnumerable<Byte[]> ReadDataFromSFile(string sFileName)
        {
            using (FileStream fs = File.Open(sFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (StreamReader str = new StreamReader(fs))
            {
                string line = str.ReadLine();

                while (line != null)
                {
                    if (line.Length >= 4)
                    {
                        if (line[0] != 'S')
                        {
                            throw new FormatException($"Unexpected first character in download file line, was {line[0]} instead of expected 'S'");
                        }

                        int addressLength;

                        // The record type sets the address width: S1 uses two bytes, S2 three and
                        // S3 four.
                        if (line[1] == '1')
                        {
                            addressLength = 2;
                        }
                        else if (line[1] == '2')
                        {
                            addressLength = 3;
                        }
                        else if (line[1] == '3')
                        {
                            addressLength = 4;
                        }
                        else
                        {
                            line = str.ReadLine();
                            continue;  // not important for application
                        }

                        Byte calculatedChecksum = 0;

                        // String is position 0='s' 1='addressLength' 2='Count' 
                        Byte byteCount = (Byte)((Byte)(CharToHex((byte)line[2]) << 4) + CharToHex((byte)line[3]));
                        calculatedChecksum += byteCount;

                        Byte[] tempaddress = new Byte[4];  // hold command + address 
                        // The count covers the address, data and checksum bytes; removing the
                        // address and checksum and adding four for the padded address gives the
                        // length. Example: S104100001EA has count 4 and address width 2, so 4 - 2
                        // - 1 + 4 = 5 bytes: 00 10 00 00 01.
                        Byte[] command = new Byte[byteCount - addressLength - 1 + 4];  // so that it can be combined with other 'comands' to the device

                        // Right-aligns the address in tempaddress, so the S1 address 1000 becomes
                        // 00 00 10 00.
                        int commandIndexForAddress = 4 - addressLength;
                        for (int i = 0; i < addressLength; i++)
                        {
                            tempaddress[commandIndexForAddress++] = (Byte)((Byte)(CharToHex((byte)line[4 + i * 2]) << 4) + CharToHex((byte)line[5 + i * 2]));
                        }

                        int index = 0;
                        // Copies the address reversed, putting its least significant byte first;
                        // the zero padding adds nothing to the checksum.
                        for (int i = 3; i >= 0; i--)
                        {
                            command[index++] = tempaddress[i];
                            calculatedChecksum += tempaddress[i];
                        }

                        // String is position 0='s' 1='addressLength' 2-3='Count' 4...(4+addressLength)*2
                        int characterIndex = (addressLength + 2) * 2;
                        byteCount = (Byte)(byteCount - (addressLength + 1));  // +1 for 'checksum'

                        for (int i = 0; i < (byteCount); i++)
                        {
                            Byte value = (Byte)((byte)(CharToHex((byte)line[characterIndex]) << 4) + CharToHex((byte)line[characterIndex + 1]));
                            characterIndex += 2;
                            command[index++] = value;
                            calculatedChecksum += value;
                        }

                        // String is position 0='s' 1='addressLength' 2-3='Count' 4...(4+addressLength)*2
                        {
                            Byte checksum = (Byte)((byte)(CharToHex((byte)line[characterIndex]) << 4) + CharToHex((byte)line[characterIndex + 1]));
                            calculatedChecksum += checksum;

                            // The one-byte sum of the count, address, data and checksum bytes must
                            // be 0xFF. Example: 04 + 10 + 00 + 01 = 0x15, and 0x15 + 0xEA = 0xFF.
                            if (calculatedChecksum != 0xff)
                            {
                                throw new FormatException($"Line checksum error");
                            }
                        }

                        yield return command;
                    }

                    line = str.ReadLine();
                }
            }
        }

        /// <summary>
        /// Maps the ASCII codes of '0'-'9' to 0-9 and of 'A'-'F' to 10-15 by subtraction.
        /// </summary>
        private static byte CharToHex(byte val)
        {
            if (val > 0x39)
            {
                return (byte)(val - (0x41 - 0xa));
            }

            return (byte)(val - 0x30);
        }
    }
}
