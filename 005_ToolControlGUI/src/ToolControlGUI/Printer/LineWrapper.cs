/*
 * Splits text into lines of about maxCharsLine characters, breaking only at single spaces, and
 * yields them lazily. Text that already fits, or has no space, comes back unchanged as one line.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ToolControlGUI.Printer
{
    public static class LineWrapper
    {
        public static IEnumerable<string> WrapLines(string target, int maxCharsLine)
        {
            if (target.Length <= maxCharsLine)
            {
                yield return target;
            }
            else
            {
                string[] words = target.Split(' ');
                if (words.Length == 1)
                {
                    yield return target;
                }
                else
                {
                    var line = new StringBuilder(words[0]);
                    foreach (string word in words.Skip(1))
                    {
                        // The +1 counts the joining space. For example, with a max of 10, the line
                        // "hello" (5) plus "world" (5) needs 11, so "hello" is yielded first.
                        if (line.Length + word.Length + 1 > maxCharsLine)
                        {
                            yield return line.ToString();
                            line.Clear();
                        }

                        line.Append(' ');
                        line.Append(word);
                    }
                    yield return line.ToString();
                }
            }
        }
    }
}
