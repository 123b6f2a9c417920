/*
 * Picks a row layout per SMS item: Emisor equal to "EMPRESA" gets the emisor cell, every other SMS
 * the receptor cell.
 */
using SolteNo.Models.CustomModels;
using Xamarin.Forms;

namespace SolteNo.Controls.SMS
{
    class MyTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate emisorDataTemplate;
        private readonly DataTemplate receptorDataTemplate;

        /// <summary>
        /// Both templates are built once here and reused for every item.
        /// </summary>
        public MyTemplateSelector()
        {
            emisorDataTemplate = new DataTemplate(typeof(EmisorViewCell));

            receptorDataTemplate = new DataTemplate(typeof(ReceptorViewCell));
        }
       

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is Models.CustomModels.SMS sms)
            {
                // The comparison is case-sensitive, so "empresa" or a null Emisor gets the
                // receptor template.
                if (sms.Emisor == "EMPRESA") return emisorDataTemplate;
                else return receptorDataTemplate;
            }
            // Items that are not SMS get no template.
            return null;
        }
    }
}
