/* Stand-in for Windows' shell32.dll under Mono: accepts the taskbar app id and answers S_OK. */
int SetCurrentProcessExplicitAppUserModelID(const void *appId)
{
    (void)appId;
    return 0;
}
