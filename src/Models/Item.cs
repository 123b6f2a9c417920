/*
 * Plain data holder for Id, Text and Description strings, with no behaviour of its own.
 */
using SolteNo.ViewModels.Base;
using System.Runtime.CompilerServices;
namespace SolteNo.Models
{
    public class Item
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public string Description { get; set; }
    }
}
