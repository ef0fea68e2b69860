/*
 * Holds an ID and display text; ToString returns only Values.
 */
namespace ZalvaBex
{
    public class CItem
    {
        public string ID { get; set; }
        public string Values { get; set; }

        public override string ToString()
        {
            return Values;
        }
    }
}
