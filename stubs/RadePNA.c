/*
 * Stand-in for the streaming client's native library RadePNA.dll, for running the tests under
 * Mono on Linux (Mono loads libRadePNA.so in its place). The streaming client is not here, so
 * there is no offline copy of a streamed app to delete: the call reports success (0).
 */
int RadePNA_OfflineAppDelete(const unsigned short *id)
{
    (void)id;
    return 0;
}
