using System;

namespace SolteNo.Models.CustomModels
{
    /// <summary>
    /// Fila del menú lateral; TargetType es la página que abre.
    /// </summary>
    public class MenuPageMenuCustomItem
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Icon { get; set; }
        public Type TargetType { get; set; }
    }
}
