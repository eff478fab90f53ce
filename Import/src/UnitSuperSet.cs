/*
 * Wraps a single nullable Boolean, IsMM, which starts as null and is read and written freely.
 */
namespace Import
{
  public class UnitSuperSet
  {
    #region Properties
    private bool? _bIsMM;
    public bool? IsMM
    {
      get
      {
        return _bIsMM;
      }
      set
      {
        _bIsMM = value;
      }
    }
    #endregion

    public UnitSuperSet()
    {

    }
  }

}
