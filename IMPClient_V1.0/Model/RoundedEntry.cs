/*
 * Subclass of Entry that adds no behavior of its own yet.
 */
using Xamarin.Forms;

namespace IMPClient.Model
{
    public class RoundedEntry:Entry
    {
        public RoundedEntry()
        {
        }
    }
}
