/*
 * Fills one research claim row: each Init overload sets the title and amount text, picks the icon
 * sprite by its XML id and resizes it, then shows a signed bonus label or hides it when there is
 * no bonus. The overloads differ only in the bonus type and in how zero and the sign are decided.
 */
using UnityEngine;

public class ResearchClaimSlotController : MonoBehaviour {
	public UILabel titleLabel;
	public UILabel amountLabel;
	public UILabel bonusLabel;
	public UISprite iconSprite;



	public void Init(string title, string amount, int bonus, string sprite) {
		titleLabel.text = title;
		amountLabel.text = amount;
		iconSprite.SetUISpriteNameUsingXmlId(sprite);
		WinMgr.MakePixelPerfectTimesPercent( iconSprite );

		if (bonus != 0) {
			bonusLabel.gameObject.SetActive( true );
			// The sign is written separately and only the magnitude is formatted, so -1500 gives
			// "-" followed by the delimited 1500.
			bonusLabel.text = (bonus >= 0 ? "+" : "-") + NumericFormatter.ToDelimitedString( Mathf.Abs(bonus) );
		}
		else {
			bonusLabel.gameObject.SetActive( false );
		}
	}

	public void Init(string title, string amount, float bonus, string sprite) {
		titleLabel.text = title;
		amountLabel.text = amount;
		iconSprite.SetUISpriteNameUsingXmlId(sprite);
		WinMgr.MakePixelPerfectTimesPercent( iconSprite );

		// Values within Mathf.Epsilon of zero count as no bonus, so tiny float noise hides the
		// label.
		if (bonus > Mathf.Epsilon || bonus < -Mathf.Epsilon) {
			bonusLabel.gameObject.SetActive( true );
			bonusLabel.text = (bonus >= 0f ? "+" : "-") + NumericFormatter.ToDelimitedString( Mathf.Abs(bonus) );
		}
		else {
			bonusLabel.gameObject.SetActive( false );
		}
	}

	public void Init(string title, string amount, double bonus, string sprite) {
		titleLabel.text = title;
		amountLabel.text = amount;
		iconSprite.SetUISpriteNameUsingXmlId(sprite);
		WinMgr.MakePixelPerfectTimesPercent( iconSprite );

		if (bonus > Mathf.Epsilon || bonus < -Mathf.Epsilon) {
			bonusLabel.gameObject.SetActive( true );
			// The double is narrowed to float before formatting, so very large or very precise
			// values lose digits.
			bonusLabel.text = (bonus >= 0d ? "+" : "-") + NumericFormatter.ToDelimitedString( Mathf.Abs((float) bonus) );
		}
		else {
			bonusLabel.gameObject.SetActive( false );
		}
	}

	public void Init(string title, string amount, string bonus, string sprite, bool negative = false) {
		titleLabel.text = title;
		amountLabel.text = amount;
		iconSprite.SetUISpriteNameUsingXmlId(sprite);
		WinMgr.MakePixelPerfectTimesPercent( iconSprite );

		// The string carries no sign of its own, so only the negative flag picks the prefix; a
		// null or empty bonus hides the label.
		string prefix = negative ? "-" : "+";
		if (!string.IsNullOrEmpty(bonus)) {
			bonusLabel.gameObject.SetActive( true );
			bonusLabel.text = prefix + bonus;
		}
		else {
			bonusLabel.gameObject.SetActive( false );
		}
	}
}
