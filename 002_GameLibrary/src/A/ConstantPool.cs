/*
 * Holds a byte buffer loaded once from an embedded resource and reads typed values out of it by
 * byte offset. The static constructor fills Data on first use of the class, before any reader
 * runs. The fixed-width getters then decode the bytes at the given offset with BitConverter.
 * CopyArray first reads a variable-width byte count at the offset, then copies that many bytes
 * out.
 */
namespace A {
    using System;
    using System.IO;
    using System.Reflection;
    
    
    sealed class ConstantPool {
        
        internal static readonly byte[] Data;
        
        internal readonly int Value;
        
        /// <summary>
        /// The resource name is kept base64-encoded and turned back into text with UTF8 before the
        /// lookup. If no resource has that name, GetManifestResourceStream returns null, and that
        /// null is passed on to Decode.
        /// </summary>
        static ConstantPool() {
            if ((Data == null)) {
                string s = "Z25vbW9yaWFsaWIl";
                byte[] b = System.Convert.FromBase64String(s);
                s = System.Text.Encoding.UTF8.GetString(b, 0, b.Length);
                Stream str = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(s);
                Data = Protection.ResourceDecoder.Decode(0, str);
            }
        }
        
        /// <summary>
        /// Reads four bytes at offset in the machine's byte order. Data must hold four bytes from
        /// offset onward, or BitConverter throws; the other getters need eight, four and eight
        /// bytes.
        /// </summary>
        internal static int GetInt32(int offset) {
            return BitConverter.ToInt32(Data, offset);
        }
        
        internal static long GetInt64(int offset) {
            return BitConverter.ToInt64(Data, offset);
        }
        
        internal static float GetSingle(int offset) {
            return BitConverter.ToSingle(Data, offset);
        }
        
        internal static double GetDouble(int offset) {
            return BitConverter.ToDouble(Data, offset);
        }
        
        /// <summary>
        /// The top bits of the prefix pick its width. With bit 7 clear, one byte gives 0-127. With
        /// bit 7 set and bit 6 clear, two big-endian bytes are used with bit 7 masked off. With
        /// both set, four bytes are used with both masked off. For example, 0x81 0x02 gives (0x01
        /// &lt;&lt; 8) | 0x02 = 258, and offset moves past the two prefix bytes.
        /// </summary>
        internal static void CopyArray(Array destination, int offset) {
            int length = 0;
            if ((((Data[offset] & 128) 
                        == 0))) {
                length = Data[offset];
                offset = (offset + 1);
            }
            else {
                if ((((Data[offset] & 64) 
                            == 0))) {
                    length = ((Data[offset] & -129) 
                                << 8);
                    length = (length | Data[(offset + 1)]);
                    offset = (offset + 2);
                }
                else {
                    length = ((Data[offset] & -193) 
                                << 24);
                    length = (length | (Data[(offset + 1)] 
                                    << 16));
                    length = (length | (Data[(offset + 2)] 
                                    << 8));
                    length = (length | Data[(offset + 3)]);
                    offset = (offset + 4);
                }
            }
            // A zero length copies nothing. Otherwise destination must be a primitive-typed array
            // with room for at least length bytes, and it is filled from byte 0.
            if ((length < 1)) {
                return;
            }
            Buffer.BlockCopy(Data, offset, destination, 0, length);
            return;
        }
    }
}
