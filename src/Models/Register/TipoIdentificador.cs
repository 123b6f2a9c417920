namespace SolteNo.Models.Register
{
    /// <summary>
    /// Tipo de identificador (DNI, NIE, pasaporte) que ofrece el servidor.
    /// </summary>
    public class TipoIdentificador
    {
        public int Codigo { get; set; }
        public string Descripcion { get; set; }
    }
}
