/*
 * Plain data holder pairing an Id string with a Text string, with no behaviour.
 */
namespace SolteNo.Models
{
    public class Element
    {
        public string Id { get; set; }
        public string Text { get; set; }
    }
}
