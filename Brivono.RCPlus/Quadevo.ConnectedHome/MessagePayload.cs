namespace Quadevo.ConnectedHome
{
    /// <summary>
    /// Marks a class that travels as the payload of a Message.
    /// </summary>
    public interface MessagePayload
    {
    }
}
