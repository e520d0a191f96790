/* Stand-in for Windows's uxtheme.dll, which Mono does not have: CityGSR's windows call SetWindowTheme
 * to give their lists the Explorer look. Built as libuxtheme.so beside CityGSR.exe; it themes nothing. */
int SetWindowTheme(void *hwnd, const void *subAppName, const void *subIdList)
{
    return 0;
}
