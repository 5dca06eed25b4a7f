/*
 * Adds to the external base component a helper that builds an ErrorSchema from a status code,
 * message and description.
 */
using Real.MELBENO.Schemas;
using System.Net;

namespace Real.MELBENO.Abstractions
{
    public class BaseComponent : RenbeTro.BaseApi.Abstractions.BaseComponent
    {
        public BaseComponent() : base()
        {
            
        }

        public ErrorSchema GetStatus(HttpStatusCode? code, string message, string description)
        {
            return new ErrorSchema() {
                Code = (int) (code ?? 0),
                Message = message,
                Description = description
            };
        }
    }
}
