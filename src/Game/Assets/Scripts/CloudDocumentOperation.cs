// A Cloud load or save that finishes in a later frame; poll Finished, then read Success, Error and Result.
public class CloudDocumentOperation
{
    public CloudDocumentOperation(string filename)
    {
        Filename = filename;
    }

    public string Filename { get; private set; }

    public bool Finished { get; private set; }

    public bool Success
    {
        get { return Finished && Error == CloudDocumentError.None; }
    }

    public CloudDocumentError Error { get; set; }

    // The document loaded (or saved), null if there is none.
    public object Result { get; private set; }

    internal void Finish(CloudDocumentError error, object result)
    {
        Error = error;
        Result = result;
        Finished = true;
    }
}
