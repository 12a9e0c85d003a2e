/// <summary>
/// Decodes each char by XORing its low byte with the distance from the string's end (length minus
/// index) and its high byte with its index. It then returns the interned result.
/// </summary>
public class StringDecoder
{
    public StringDecoder()
    {
    }

    public static string Decode(string text)
    {
        int length = text.Length;
        char[] result = new char[length];
        for (int index = 0; index < result.Length; index++)
        {
            char encoded = text[index];
            byte low = (byte)(encoded ^ (length - index));
            byte high = (byte)((encoded >> 8) ^ index);
            result[index] = (char)((high << 8) | low);
        }
        return string.Intern(new string(result));
    }
}
