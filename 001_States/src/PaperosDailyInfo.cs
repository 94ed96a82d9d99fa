/// <summary>
/// Magazine whose cover, colour, ad images, title and description are fixed in code instead of
/// being read from localisation.
/// </summary>
public class PaperosDailyInfo : MagazineInfo {
	public PaperosDailyInfo() {
		this.coverImage = "magazine_paperosdaily";
		this.color = "[5C4436]";
		
		this.adImage1 = "magazine_issue1_ad1";
		this.adImage2 = "magazine_issue1_ad2";
		this.adImage3 = "magazine_issue1_ad3";
	}

	public override string Title {
		get { return "Paperos Daily"; }
	}
	public override string Description {
		get { return "Community News"; }
	}
}
