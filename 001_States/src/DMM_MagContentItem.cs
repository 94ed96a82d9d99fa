using System;
using UnityEngine;

// One article in the list of a magazine issue: its title, description and price (or "unlocked" text);
// a click selects it (reads a text or bought article, offers to buy the others).
public class DMM_MagContentItem : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel descriptionLabel;
	public UILabel priceLabel;
	public UISprite image;

	private MagazineInfo.Article article;
	private Action selected;

	public void SetArticle(MagazineInfo.Article article, Action onSelected)
	{
		this.article = article;
		name = article.id;
		selected = onSelected;
		UIEventListener.Get(gameObject).onClick = X =>
		{
			MediaLibrary.Instance.PlayTapSound();
			if (selected != null)
				selected();
		};
		Update();
	}

	public void Update()
	{
		if (article == null)
			return;
		titleLabel.text = article.Title;
		if (descriptionLabel != null)
			descriptionLabel.text = article.Description;
		if (image != null && !string.IsNullOrEmpty(article.image) && !article.image.Contains(Language.MissingMarker))
			image.spriteName = article.image;
		if (priceLabel != null)
		{
			bool isText = article.contentType == MagazineInfo.Article.ContentType.Text;
			priceLabel.gameObject.SetActive(!isText);
			priceLabel.text = DMM_PurchaseHandler.IsBought(article) ? article.UnlockedText : article.Price_text;
		}
	}
}
