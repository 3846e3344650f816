namespace obvoTix.School.SystemWebPart.Helper
{
  /// <summary>
  /// Group names kept as readonly string fields rather than constants.
  /// </summary>
  public static class SiteGroupNames
  {
    public static readonly string Benutzer = "Benutzer";

    public static readonly string Reader = "Leser";
  }
}
