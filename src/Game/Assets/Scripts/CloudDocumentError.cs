// Result of a Cloud document operation.
public enum CloudDocumentError
{
    None,
    CloudUnavailable,
    DocumentNotFound,
    DownloadTimeout,
    InvalidArguments,
    InvalidPlatform,
    InvalidVersionIdentifier,
    InvalidVersionsHash,
    NativeError,
    OverwriteError,
    PluginError,
    SyncError,
}
