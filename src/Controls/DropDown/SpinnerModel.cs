namespace MasterLink.Controls.DropDown;

/// <summary>
/// An entry of DropDownView: its value and the text its menu shows.
/// </summary>
public class SpinnerModel
{
    public Enum EnumValue { get; set; }

    public string Text { get; set; }

    public override string ToString() => Text;
}
