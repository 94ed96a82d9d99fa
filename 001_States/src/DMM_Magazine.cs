using UnityEngine;

// A view of one magazine issue (its cover in the magazine list, the cover column beside its articles).
public abstract class DMM_Magazine : MonoBehaviour
{
	public abstract void SetMagInfo(MagazineInfo info, bool showDetails = false);
}
