/*
 * Bare EAP message built from a code alone, adding no type or attributes.
 */
namespace eap
{
    public class EAPSuccessFailureMessage : EAPMessage
    {
        public EAPSuccessFailureMessage(Code code) : base(code)
        {
        }
    }
}
