namespace CA.Core
{
  public static class Build
  {
#if DEBUG
    public static readonly bool IsDebug = true;
#else
    public static readonly bool IsDebug = false;
#endif
  }
}
