/*
 * Carries a user's credentials together with company, code and profile fields between the app and
 * the backend API. DataLogin and DataNotificaciones serialize it to JSON, and DataLogin reads it
 * back from responses. Each constructor fills a different subset of the properties and leaves the
 * rest at their defaults: null strings, zero numbers and false flags. Which fields a request sends
 * therefore depends on the constructor chosen.
 */
using SolteNo.ViewModels.Base;
namespace SolteNo.Models
{
    public class Login
    {
        public string Usuario { get; set; }
        public string Password { get; set; }
        public int Empresa { get; set; }
        public long Codigo { get; set; }
        public string Direccion_CenCli { get; set; }
        public string Puesto { get; set; }
        public string Horario { get; set; }
        public string Nombre_Cliente { get; set; }
        public string TipoCaptura { get; set; }
        public bool EsTrabajador { get; set; }
        public bool EmailVerificado { get; set; }
        public string Mensaje { get; set; }
        public int EmpresaCandidato { get; set; }

        /// <summary>
        /// Newtonsoft.Json needs this parameterless constructor to build a Login when
        /// deserializing, because the class also has several constructors with parameters.
        /// </summary>
        public Login() { }

        public Login(string usuario) { Usuario = usuario; }

        public Login(string usuario, string password)
        {
            Usuario = usuario;
            Password = password;
        }

        public Login(string usuario, long cod)
        {
            Usuario = usuario;
            Codigo = cod;
        }

        /// <summary>
        /// Differs from the next constructor only in also setting EmailVerificado;
        /// Direccion_CenCli, Puesto, Horario, Nombre_Cliente, TipoCaptura and Mensaje stay null.
        /// </summary>
        public Login(string usuario, string pass, int emp, long cod, bool esTrab, bool emailverificado)
        {
            Usuario = usuario;
            Password = pass;
            Empresa = emp;
            Codigo = cod;
            EsTrabajador = esTrab;
            EmailVerificado = emailverificado;
        }

        public Login(string usuario, string pass, int emp, long cod, bool esTrab)
        {
            Usuario = usuario;
            Password = pass;
            Empresa = emp;
            Codigo = cod;
            EsTrabajador = esTrab;
        }

        /// <summary>
        /// The sms argument lands in Mensaje; Password stays null and Empresa stays 0, which the
        /// next overload sets through emp.
        /// </summary>
        public Login(string usuario, long cod, string direccion_CenCli, string puesto,
                     string horario, string nombre_Cliente, string sms, string tipocap, bool estrab, bool emailverifica)
        {
            Usuario = usuario;
            Codigo = cod;
            Direccion_CenCli = direccion_CenCli;
            Puesto = puesto;
            Horario = horario;
            Nombre_Cliente = nombre_Cliente;
            TipoCaptura = tipocap;
            EsTrabajador = estrab;
            EmailVerificado = emailverifica;
            Mensaje = sms;
        }
        public Login(string usuario,  int emp, long cod, string direccion_CenCli, string puesto,
                     string horario, string nombre_Cliente, string sms, string tipocap, bool estrab, bool emailverifica)
        {
            Usuario = usuario;
            Codigo = cod;
            Direccion_CenCli = direccion_CenCli;
            Puesto = puesto;
            Horario = horario;
            Nombre_Cliente = nombre_Cliente;
            TipoCaptura = tipocap;
            EsTrabajador = estrab;
            Mensaje = sms;
            Empresa = emp;
            EmailVerificado = emailverifica;
        }
    }
}
