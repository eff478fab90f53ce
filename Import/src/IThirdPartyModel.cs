using System.Collections.Generic;

namespace Import
{
  /** Common file with access to the non-integrated parts of other libraries. **/

  public interface IThirdPartyModel
  {
    void UpdateVisibilities(List<LayerColorItem> updateSet);
  }
}
