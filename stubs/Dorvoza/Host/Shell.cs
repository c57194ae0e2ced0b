namespace Sysatro.Dorvoza.PluLib {
public abstract class PlugInGear {
  public virtual string Name { get { return ""; } } public virtual string Version { get { return ""; } } public virtual string Author { get { return ""; } } public virtual string Date { get { return ""; } } public virtual string Copyright { get { return ""; } }
  public virtual void OnInit(PlugEventArgs e) {} public virtual void OnEnter(PlugEventArgs e) {} public virtual void OnExit(PlugEventArgs e) {} public virtual void OnUpdate(PlugEventArgs e) {} public virtual void OnKey(PlugEventArgs e) {}
  public virtual void OnShapeAction(object sender, SpreadsheetGear.Windows.Forms.ShapeActionEventArgs e) {}
  public virtual void OnClick(object sender, System.EventArgs e) {}
  public virtual void OnPaste(object sender, System.EventArgs e) {}
  public virtual void OnClear(object sender, System.EventArgs e) {}
  public virtual void OnRangeChanged(object sender, SpreadsheetGear.Windows.Forms.RangeChangedEventArgs e) {}
  public virtual bool OnRangeSelectionChanging(object sender, SpreadsheetGear.Windows.Forms.RangeSelectionChangingEventArgs e) { return false; }
  public virtual void OnRangeSelectionChanged(object sender, SpreadsheetGear.Windows.Forms.RangeSelectionChangedEventArgs e) {}
  public virtual void OnScrollPositionChanged(object sender, SpreadsheetGear.Windows.Forms.ScrollPositionChangedEventArgs e) {}
  public virtual void OnMouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {}
  public virtual void OnMouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {}
  public virtual void OnKeyUp(object sender, System.Windows.Forms.KeyEventArgs e) {}
  public virtual void OnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {}
  public virtual void OnKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e) {}
  public virtual void OnCellBeginEdit(object sender, SpreadsheetGear.Windows.Forms.CellBeginEditEventArgs e) {}
  public virtual void OnCellEndEdit(object sender, SpreadsheetGear.Windows.Forms.CellEndEditEventArgs e) {}
}
public class PlugEventArgs : System.EventArgs {} public class ShapeCheckBox {} public class Theme {} public enum EStoreMode {} }
namespace Sysatro.Dorvoza.DatLib { public class TDatabase {} public class TRecord {} }
namespace Sysatro.Dorvoza.XmlLib { public class SerializableDictionary<TKey,TValue> : System.Collections.Generic.Dictionary<TKey,TValue> {} }
namespace Sysatro.Dorvoza.FileLib { internal class Placeholder__ {} }
namespace Sysatro.Dorvoza.NumLib { internal class Placeholder__ {} }
namespace Sysatro.Dorvoza.MatLib { internal class Placeholder__ {} }
namespace Sysatro.Spreadsheet { internal class Placeholder__ {} }
