using System;

namespace galriTra
{
	/// <summary>A settings folder was collapsed.</summary>
	public delegate void CollapsedHandler(galriTra.Controls.SettingsFolder sf);

	/// <summary>A settings folder was enlarged.</summary>
	public delegate void EnlargedHandler(galriTra.Controls.SettingsFolder sf);
}

namespace galriTra.Controls
{
	/// <summary>What a calendar picks: one date, a moment (date and time), one date of a period, or a period.</summary>
	public enum ECalendarType
	{
		ctDate,
		ctMoment,
		ctSingle,
		ctPeriod,

		// The names the log page of the settings (013) gives them: a day, a span of time ("8:00 - 20:00").
		ShowDate = ctDate,
		ShowTime = ctPeriod,

		// The older names of the statistics' filters (005, 018): a period, a moment.
		Date = ctPeriod,
		DateTime = ctMoment
	}

	/// <summary>What a calendar combo shows: a date, dates of a period, a time or times of a period.</summary>
	public enum ECalendarViewType
	{
		Date,
		Dates,
		Time,
		Times,

		// The names the system settings (013) give them.
		TimeOnly = Time
	}

	/// <summary>The kind of a row of SettingsList.</summary>
	public enum ESettingType
	{
		Label,
		Line,
		CheckBox,
		TextBox,
		TextBoxPass,
		SpinEdit,
		DateTime,
		HyperLink,
		ComboBox,
		ScriptCombo,
		FileFolder,
		IvrFileFolder,
		Arbitrary
	}

	/// <summary>How a value of an editor is checked while typed (MaskProperties).</summary>
	public enum EMaskType
	{
		None,
		Simple,
		Numeric,
		Regex,
		Regular,
		DateTime
	}

	/// <summary>The direction of lanvariaUpDownButton.</summary>
	public enum EUpDownButtonType
	{
		Up,
		Down
	}

	/// <summary>The side on which lanvariaBevel draws its line.</summary>
	public enum EBevelType
	{
		LineTop,
		LineBottom,
		LineRight,
		LineLeft,
		/// <summary>The name the number editor (013) gives the line under its top panel.</summary>
		RUBlack = LineBottom,
		/// <summary>The names the plugins screen (013) gives a horizontal line.</summary>
		Horizontal = LineBottom,
		Horizonal = LineBottom,
		/// <summary>The name the script editor's files (018) give a line at the bottom.</summary>
		lanvariaBevelBottom = LineBottom,
		/// <summary>The web form card's (020) name for the line under its buttons.</summary>
		Down = LineBottom,
		// The names the settings pages (013) give their separator lines.
		TopLine = LineTop,
		Raised = LineBottom,
		Vertical = LineLeft,
		// More names the script editor's files (018) use.
		Bottom = LineBottom,
		HorizontalLine = LineTop,
		VerticalBevel = LineLeft,
		/// <summary>The name the client forms' saving page (043) gives the line under its header.</summary>
		eSunkenOuter = LineBottom
	}

	public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);
	/// <summary>A button of lanvariaButtonBar was pressed; the argument is the button's tag.</summary>
	public delegate void ButtonPressed_handler(object tag);
	public delegate void ChangingEventHandler(object sender, ChangingEventArgs e);
	public delegate void ClosedEventHandler(object sender, EventArgs e);
	public delegate void CloseCrossClicked_handler(object sender);

	public delegate void DoCheck(lanvariaCheckBox sender, bool value);
	public delegate void DoClick(lanvariaCheckBox sender);
	public delegate void DoUp(lanvariaCheckBox sender);
	public delegate void DoDown(lanvariaCheckBox sender);

	public delegate void DoOnNodeSelected(TreeItemInfo item);
	public delegate void DoOnNodeDblClicked(TreeItemInfo item);
	public delegate void DoOnNodeChecked(TreeItemInfo item, bool value);
	public delegate void DoOnNodeExpanded(TreeItemInfo item, bool value);

	public delegate void DoOnNodeSelectedTreeSimple(TreeSimpleItemInfo item);
	public delegate void DoOnNodeDblClickedTreeSimple(TreeSimpleItemInfo item);
	public delegate void DoOnNodeCheckedTreeSimple(TreeSimpleItemInfo item, bool value);
	public delegate void DoOnNodeExpandedTreeSimple(TreeSimpleItemInfo item, bool value);
	/// <summary>Returning false refuses the check change of the item.</summary>
	public delegate bool DoOnNodeCanCheckedTreeSimple(TreeSimpleItemInfo item, bool value);
}
