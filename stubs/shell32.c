/*
 * Stand-in for the Windows shell's shell32.dll, for running the tests under Mono on Linux
 * (Mono loads libshell32.so in its place). There is no Windows shell here to tell of changed
 * file associations, so SHChangeNotify has no one to notify and returns.
 */
void SHChangeNotify(int eventId, unsigned int flags, const void *item1, const void *item2)
{
    (void)eventId;
    (void)flags;
    (void)item1;
    (void)item2;
}
