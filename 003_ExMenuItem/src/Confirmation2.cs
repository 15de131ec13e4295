namespace ExMenuItem
{
  /// <summary>
  /// The same question for a name holding "[]", whose folder is named without the brackets.
  /// </summary>
  public class Confirmation2 : Confirmation_Create
  {
    protected override string FolderName()
    {
      return app_data.file.Name.Replace("[]", "");
    }
  }
}
