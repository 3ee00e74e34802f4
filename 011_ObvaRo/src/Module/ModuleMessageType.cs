namespace ObvaRo.Module
{
    /// <summary>
    /// Replies of the module host protocol: a reply holding only MESSAGE_NOT_SUPPORTED refuses the request.
    /// </summary>
    public enum ModuleMessageType : byte
    {
        MESSAGE_NOT_SUPPORTED = 0xFE
    }
}
