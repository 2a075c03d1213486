/// <summary>
/// Reads a named value through MyRegistry from a subkey under a fixed SOFTWARE registry path.
/// </summary>
public class ReadRegistry
{
    public static string Get_Reg_Value(string Subkey, string Key)
    {
        MyRegistry re = new MyRegistry();
        re.SubKey = "SOFTWARE" + @"\" + "GalnoNo" + @"\" + Subkey;
        re.ShowError = true;
        return re.Read(Key);
    }
}
