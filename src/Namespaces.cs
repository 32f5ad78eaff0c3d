// Namespaces that src imports (TestIntro.cs, StageRectOcclusion.cs, FacebookManager.cs) but takes no type from.
namespace EvraDor.HomeStory { }
namespace EvraDor.HomeStory.DataTable { }
namespace BW { }
namespace FormulaBase { }
namespace GamePlayEnum { }
