/*
 * Builds magazine and article records from the "MagazineContent" localisation table, using
 * numbered keys such as Mag{id}_Article{n}_Title. MagazineInfo.ReadFromLocalisation reads a
 * magazine's colour and images once. Its Articles list is filled lazily on first access by calling
 * Article.ReadFromLocalisation with rising indexes until one has no title. Titles, descriptions,
 * price and unlock texts are looked up again through Language.Get on every read, while type,
 * content lines, image and price come from the LanguageCode.AA cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class MagazineInfo
{
	private const string titleFormat = "Mag{0}_Title";
	private const string descriptionFormat = "Mag{0}_Description";
	private const string coverImageFormat = "Mag{0}_CoverImage";

	private const string adImage1Format = "Mag{0}_AdImage1";
	private const string adImage2Format = "Mag{0}_AdImage2";
	private const string adImage3Format = "Mag{0}_AdImage3";

	private const string colorFormat = "Mag{0}_Color";
	public class Article {
		public enum ContentType {
			Error,
			Recipes,
			CharacterClass,
			Text,
			Items,
			CanUseThisForWhateverLater,
			Character,
			Quest,
			Removed,
		}

		private const string idFormat = "Mag{0}_Article{1}";

		private const string titleFormat = "Mag{0}_Article{1}_Title";
		private const string contentTypeFormat = "Mag{0}_Article{1}_ContentType";
		/// <summary>
		/// {2} is the 1-based content line number; lines are read upward until the first one found
		/// in neither lookup.
		/// </summary>
		private const string contentFormat = "Mag{0}_Article{1}_Content_{2}";

		private const string descriptionFormat = "Mag{0}_Article{1}_Description";
		private const string priceFormat = "Mag{0}_Article{1}_Price";
		private const string imageFormat = "Mag{0}_Article{1}_Image";

		private const string unlockedTextFormat = "Mag{0}_Article{1}_Unlocked";

		public string id;
		public int index;
		public ContentType contentType;
		/// <summary>
		/// Each entry is either the cached AA text or, when only Language.Get has the line, the key
		/// itself.
		/// </summary>
		public List<string> content = new List<string>();
		public string image;
		public int price;
		/// <summary>
		/// Title, Description, Price_text and UnlockedText build their keys from this magazine's
		/// id, so it must be set before they are read.
		/// </summary>
		public MagazineInfo magazine;
		public delegate void UnlockedDelegate(Article article);
		public event UnlockedDelegate unlockedEvent;

		public string Title {
			get {
				return Language.Get(string.Format(titleFormat, magazine.id, index), "MagazineContent");
			}
		}
		public string Description {
			get {
				return Language.Get(string.Format(descriptionFormat, magazine.id, index), "MagazineContent");
			}
		}
		public string Price_text {
			get {
				string text = Language.Get(string.Format(priceFormat, magazine.id, index), "MagazineContent");
				// A missing or "#!#"-marked entry falls back to Default_PriceText, then "[price]"
				// is filled in: "Costs [price]" with price 50 gives "Costs 50".
				if(string.IsNullOrEmpty(text) || text.Contains("#!#")) {
					text = Language.Get("Default_PriceText", "MagazineContent");
				}
				return text.Replace("[price]", this.price.ToString());
			}
		}
		public string UnlockedText {
			get {
				string text = Language.Get(string.Format(unlockedTextFormat, magazine.id, index), "MagazineContent");
				if(string.IsNullOrEmpty(text) || text.Contains("#!#")) {
					text = Language.Get("Default_UnlockedText", "MagazineContent");
				}
				return text;
			}
		}

		public static Article ReadFromLocalisation(int magIndex, int articleIndex) {
			string titleKey = string.Format(Article.titleFormat, magIndex, articleIndex);
			string title = Language.Get(titleKey, "MagazineContent");
			// A title containing "#!#" means no article exists at this index, and the null return
			// ends the caller's loop.
			if(title.Contains("#!#")) {
				return null;
			}
			Article article = new Article();
			article.id = string.Format(Article.idFormat, magIndex, articleIndex);
			article.index = articleIndex;
			string typeKey = string.Format(Article.contentTypeFormat, magIndex, articleIndex);
			string typeName = Language.GetFromCache(LanguageCode.AA, typeKey, "MagazineContent");
			// A type name that matches no ContentType member makes Enum.Parse throw.
			article.contentType = (ContentType)Enum.Parse(typeof(ContentType), typeName);
			int line = 1;
			for(;;) {
				string contentKey = string.Format(Article.contentFormat, magIndex, articleIndex, line);
				// The AA cache is tried first; Language.Get is only consulted when the cache has
				// nothing usable for this line.
				string fromCache = Language.GetFromCache(LanguageCode.AA, contentKey, "MagazineContent", true);
				if(string.IsNullOrEmpty(fromCache) || fromCache.Contains("#!#")) {
					fromCache = Language.Get(contentKey, "MagazineContent");
					if(string.IsNullOrEmpty(fromCache) || fromCache.Contains("#!#")) {
						break;
					}
					article.content.Add(contentKey); // Don't bother caching title of different language for more efficient switching
				} else {
					article.content.Add(fromCache);
				}
				line++;
			}
			string imageKey = string.Format(Article.imageFormat, magIndex, articleIndex);
			article.image = Language.GetFromCache(LanguageCode.AA, imageKey, "MagazineContent");
			string priceKey = string.Format(Article.priceFormat, magIndex, articleIndex);
			// If the cached price is not an integer, TryParse leaves price at 0.
			int.TryParse(Language.GetFromCache(LanguageCode.AA, priceKey, "MagazineContent"), out article.price);
			return article;
		}

		public bool IsUnlocked() {
			return true;
		}
		public void Unlocked() {
			if(unlockedEvent != null) {
				// An exception from any subscriber is caught here, so it never reaches the caller
				// of Unlocked.
				try {
					unlockedEvent(this);
				} catch( Exception ) { }
			}
		}
	}

	public int id;

	public string coverImage;

	public string adImage1;
	public string adImage2;
	public string adImage3;

	public string color;

	public virtual string Title {
		get {
			return Language.Get(string.Format(MagazineInfo.titleFormat, this.id), "MagazineContent");
		}
	}
	public virtual string Description {
		get {
			return Language.Get(string.Format(MagazineInfo.descriptionFormat, this.id), "MagazineContent");
		}
	}

	List<Article> articles = null;
	public List<Article> Articles {
		get {
			// Built once: with Article1, Article2 typed Removed, Article3 and no Article4 title,
			// the list holds articles 1 and 3; the index still advances past removed ones.
			if(articles == null) {
				articles = new List<Article>();
				int articleIndex = 1;
				Article article;
				while((article = Article.ReadFromLocalisation(this.id, articleIndex)) != null) {
					articleIndex++;
					if(article.contentType == Article.ContentType.Removed) {
						continue;
					}
					article.magazine = this;
					articles.Add(article);
				}
			}
			return articles;
		}
	}
	
	public float UnlockPct {
		get {
			int unlocked = 0;
			int all = 0;
			foreach(Article a in this.Articles) {
				// Error and Text articles are left out of both counts; with one Text and three
				// other articles the result is 3/3 = 1, since IsUnlocked returns true, and with
				// none counted it is 1.
				if(a.contentType == Article.ContentType.Error || a.contentType == Article.ContentType.Text) {
					continue;
				}
				all++;
				if(a.IsUnlocked()) {
					unlocked++;
				}
			}
			return all == 0 ? 1f : (float)unlocked / (float)all;
		}
	}
	
	public MagazineInfo() { }

	public static MagazineInfo ReadFromLocalisation(int index) {
		string format = string.Format(MagazineInfo.titleFormat, index);
		string text = Language.Get(format, "MagazineContent");
		if(text.Contains("#!#")) {
			return null;
		}
		MagazineInfo magazine = new MagazineInfo();
		magazine.id = index;
		string format2 = string.Format(MagazineInfo.colorFormat, index);
		// The cached colour is wrapped in brackets, so "5C4436" is stored as "[5C4436]".
		magazine.color = string.Format("[{0}]", Language.GetFromCache(LanguageCode.AA, format2, "MagazineContent"));
		string format3 = string.Format(MagazineInfo.coverImageFormat, index);
		magazine.coverImage = Language.GetFromCache(LanguageCode.AA, format3, "MagazineContent");
		string format4 = string.Format(MagazineInfo.adImage1Format, index);
		magazine.adImage1 = Language.GetFromCache(LanguageCode.AA, format4, "MagazineContent");
		string format5 = string.Format(MagazineInfo.adImage2Format, index);
		magazine.adImage2 = Language.GetFromCache(LanguageCode.AA, format5, "MagazineContent");
		string format6 = string.Format(MagazineInfo.adImage3Format, index);
		magazine.adImage3 = Language.GetFromCache(LanguageCode.AA, format6, "MagazineContent");
		return magazine;
	}
}
