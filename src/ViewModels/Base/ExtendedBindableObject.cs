using System;
using System.Linq.Expressions;
using System.Reflection;
using Xamarin.Forms;

namespace SolteNo.ViewModels.Base
{
    /// <summary>
    /// BindableObject que notifica el cambio de una propiedad a partir de una expresión, sin
    /// escribir su nombre como texto.
    /// </summary>
    public abstract class ExtendedBindableObject : BindableObject
    {
        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var name = ((MemberExpression)property.Body).Member.Name;
            OnPropertyChanged(name);
        }
    }
}
