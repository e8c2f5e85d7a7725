/*
 * Loads and saves documents through an operation object, backed by local files through IOFile
 * while reporting the cloud as unavailable. FileLoad and FileSave return a CloudDocumentOperation
 * at once and run a routine through TaskManager. The routine waits one frame, does the file work,
 * then calls Finish with an error code and the document. Until Init runs, IsEnabled is false
 * whatever choice is stored; the setter writes each change back to PlayerPrefs.
 */
using System;
using System.Collections;
using UnityEngine;

// The game's save front. There is no cloud service here: IsAvailable is false and documents are
// local files (IOFile). Every operation finishes in a later frame, as a cloud request would.
public static class Cloud
{
    private const string ENABLED_KEY = "CLOUD_ENABLED";

    private static bool _isEnabled;

    public static event Action<bool> EnabledChanged;

    public static event Action<bool> AvailableChanged;

    // Raised when a document changed remotely; local files never do.
    public static event Action<string> FileUpdated;

    public static bool IsAvailable
    {
        get { return false; }
    }

    // The player's choice to keep the savegame in the cloud.
    public static bool IsEnabled
    {
        get { return _isEnabled; }
        set
        {
            // Setting the same value again neither writes PlayerPrefs nor raises EnabledChanged.
            if (_isEnabled == value)
                return;

            _isEnabled = value;
            PlayerPrefs.SetInt(ENABLED_KEY, value ? 1 : 0);
            PlayerPrefs.Save();

            if (EnabledChanged != null)
                EnabledChanged(value);
        }
    }

    public static void Init()
    {
        _isEnabled = PlayerPrefs.GetInt(ENABLED_KEY, 0) != 0;
    }

    public static CloudDocumentOperation FileLoad<T>(string filename) where T : class, IReadable, new()
    {
        var operation = new CloudDocumentOperation(filename);
        TaskManager.StartTask(LoadRoutine<T>(operation));
        return operation;
    }

    public static CloudDocumentOperation FileSave(string filename, IWritable document)
    {
        var operation = new CloudDocumentOperation(filename);
        TaskManager.StartTask(SaveRoutine(operation, document));
        return operation;
    }

    private static IEnumerator LoadRoutine<T>(CloudDocumentOperation operation) where T : class, IReadable, new()
    {
        // Waiting a frame means the operation finishes only after FileLoad has returned it to the
        // caller.
        yield return null;

        if (string.IsNullOrEmpty(operation.Filename))
        {
            operation.Finish(CloudDocumentError.InvalidArguments, null);
        }
        else if (!IOFile.Exists(operation.Filename))
        {
            operation.Finish(CloudDocumentError.DocumentNotFound, null);
        }
        else
        {
            var document = IOFile.Read<T>(operation.Filename);
            // A file that exists but reads as null is reported as NativeError.
            operation.Finish(document != null ? CloudDocumentError.None : CloudDocumentError.NativeError, document);
        }
    }

    private static IEnumerator SaveRoutine(CloudDocumentOperation operation, IWritable document)
    {
        yield return null;

        // An empty name or a null document is rejected before any write, and a failed write still
        // passes the document to Finish.
        if (string.IsNullOrEmpty(operation.Filename) || document == null)
            operation.Finish(CloudDocumentError.InvalidArguments, null);
        else if (IOFile.Write(operation.Filename, document))
            operation.Finish(CloudDocumentError.None, document);
        else
            operation.Finish(CloudDocumentError.NativeError, document);
    }
}
