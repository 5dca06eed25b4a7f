/*
 * Signal-only message: besides the thread flag it carries no data.
 */
using EventBus.Interfaces;
namespace VelvaRia.Events
{
    public class StoreCatalogReceivedEvent: IMessage
    {
        // IMessage
        public bool IsOnMainThread { get; set; }

        public StoreCatalogReceivedEvent(bool main)
        {
            IsOnMainThread = main;
        } 
    }
}
