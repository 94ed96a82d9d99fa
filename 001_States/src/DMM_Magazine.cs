// A view of one magazine issue (its cover in the magazine list, the cover column beside its articles).
public interface DMM_Magazine
{
	void SetMagInfo(MagazineInfo info, bool showDetails = false);
}
