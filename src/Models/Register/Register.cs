/*
 * Sign-up data for a new user; this is the type that IsValidUserRule passes to IDataRegister. The
 * constructor copies its eight arguments into the properties unchanged, with no trimming or
 * checks, so Password is the text as typed.
 */
namespace SolteNo.Models.Register
{
    /// <summary>
    /// Datos del alta de un usuario nuevo; TipoIden es el código del tipo de identificador.
    /// </summary>
    public class Register
    {
        public string Usuario { get; set; }
        public string Password { get; set; }
        public string Nombre { get; set; }
        public string Apellido1 { get; set; }
        public string Apellido2 { get; set; }
        public string TipoIden { get; set; }
        public string NIF { get; set; }
        public string Movil { get; set; }

        public Register(string usuario, string password, string nombre, string apellido1, string apellido2, string tipoIden, string nif, string movil)
        {
            Usuario = usuario;
            Password = password;
            Nombre = nombre;
            Apellido1 = apellido1;
            Apellido2 = apellido2;
            TipoIden = tipoIden;
            NIF = nif;
            Movil = movil;
        }
    }
}
