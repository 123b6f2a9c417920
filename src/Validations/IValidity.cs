/*
 * A settable flag telling whether something currently holds valid data.
 */
namespace SolteNo.Validations
{
    public interface IValidity
    {
        bool IsValid { get; set; }
    }
}
