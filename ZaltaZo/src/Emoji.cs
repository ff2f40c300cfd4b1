/*
 * Turns one or more Unicode code points into a string. ConvertFromUtf32 emits a surrogate pair for
 * points above U+FFFF and throws for surrogate values or for points beyond U+10FFFF.
 */
using System.Text;

namespace ZaltaZo
{
    public class Emoji
    {
        private readonly int[] codes;

        public Emoji(int[] codes)
        {
            this.codes = codes;
        }

        public Emoji(int code)
        {
            this.codes = new int[] { code };
        }

        public override string ToString()
        {
            // Reached only when the array constructor was given null.
            if (codes == null)
            {
                return string.Empty;
            }

            var builder = new StringBuilder(this.codes.Length);

            foreach (var code in this.codes)
            {
                builder.Append(char.ConvertFromUtf32(code));
            }

            return builder.ToString();
        }
    }
}
