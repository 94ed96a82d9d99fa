/*
 * SetMagInfo fills the cover from a MagazineInfo, skipping unassigned labels; the sprite keeps its
 * old name when the issue has no cover image.
 */
using UnityEngine;

// The magazine cover that shows an issue: title, description, how much of it is unlocked, cover art.
public class DMM_MagazineCover : DMM_Magazine
{
	public UILabel titleLabel;
	public UILabel descriptionLabel;
	public UILabel unlockedLabel;
	public UISprite cover;

	public override void SetMagInfo(MagazineInfo info, bool showDetails = false)
	{
		titleLabel.text = info.color + info.Title;
		if (descriptionLabel != null)
			descriptionLabel.text = info.Description;
		if (cover != null && !string.IsNullOrEmpty(info.coverImage))
			cover.spriteName = info.coverImage;
		if (unlockedLabel != null)
		{
			// Only issues that are not PaperosDailyInfo and have an article whose type is neither
			// Text nor Error show an unlocked share.
			bool hasArticles = !(info is PaperosDailyInfo) && info.Articles.Exists(X => X.contentType != MagazineInfo.Article.ContentType.Text && X.contentType != MagazineInfo.Article.ContentType.Error);
			unlockedLabel.gameObject.SetActive(showDetails && hasArticles);
			// The share is set even while hidden: UnlockPct 0.42 reads 42%.
			if (hasArticles)
				unlockedLabel.text = Mathf.RoundToInt(info.UnlockPct * 100f) + "%";
		}
	}
}
