/*
 * Loads a second embedded resource into a byte buffer on first use and returns the strings stored
 * in it at given byte offsets. Each entry is a length prefix in the same one-, two- or four-byte
 * form that ConstantPool.CopyArray reads, followed by that many bytes of UTF-16 text.
 */
namespace A {
    using System;
    using System.IO;
    using System.Reflection;
    
    
    sealed class StringPool {
        
        internal static readonly byte[] Data;
        
        static StringPool() {
            if ((Data == null)) {
                string s = "Z25vbW9yaWFsaWIk";
                byte[] b = System.Convert.FromBase64String(s);
                s = System.Text.Encoding.UTF8.GetString(b, 0, b.Length);
                Stream str = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(s);
                Data = Protection.ResourceDecoder.Decode(0, str);
            }
        }
        
        /// <summary>
        /// The length counts bytes, not characters. So a single prefix byte 0x0A is followed by ten
        /// bytes that decode to five UTF-16 characters.
        /// </summary>
        internal static string GetString(int offset) {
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
            // An empty entry returns string.Empty. A nonempty one is interned, so equal texts from
            // repeated calls share one instance.
            if ((length < 1)) {
                return string.Empty;
            }
            string text = System.Text.Encoding.Unicode.GetString(Data, offset, length);
            return string.Intern(text);
        }
    }
}
