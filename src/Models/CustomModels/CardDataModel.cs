namespace SolteNo.Models.CustomModels
{
    /// <summary>
    /// Oferta de empleo tal como llega del servidor; EstaApuntado dice si el candidato está
    /// inscrito.
    /// </summary>
    public class CardDataModel
    {
        public int Id { get; set; }
        public int Empresa { get; set; }
        public int Centro { get; set; }
        public int Oferta { get; set; }
        public string Titulo { get; set; }
        public string Poblacion { get; set; }
        public string Descripcion { get; set; }
        public string Horario { get; set; }
        public string Vacantes { get; set; }
        public string FechaPublicacion { get; set; }
        public string FechaInscripcion { get; set; }
        public string FechaFinReal { get; set; }
        public bool EstaApuntado { get; set; }
    }
}
