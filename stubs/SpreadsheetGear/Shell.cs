namespace SpreadsheetGear {
  public interface IRange {} public interface IWorkbook {} public interface IWorksheet {} public interface IStyles {}
  public struct Color {}
}
namespace SpreadsheetGear.Charts { public interface IAxis {} public interface IChart {} public interface ISeries {} public interface ISeriesCollection {} }
namespace SpreadsheetGear.Shapes { public interface IShape {} public interface IControlFormat {} }
namespace SpreadsheetGear.Drawing { public class Image {} }
namespace SpreadsheetGear.Windows.Forms {
  public class WorkbookView : System.Windows.Forms.UserControl {}
  public class CellBeginEditEventArgs : System.EventArgs {} public class CellEndEditEventArgs : System.EventArgs {}
  public class RangeChangedEventArgs : System.EventArgs {} public class RangeSelectionChangedEventArgs : System.EventArgs {}
  public class RangeSelectionChangingEventArgs : System.EventArgs {} public class ScrollPositionChangedEventArgs : System.EventArgs {}
  public class ShapeActionEventArgs : System.EventArgs {} public class ShowErrorEventArgs : System.EventArgs {}
}
