// SDD連携の名前空間のうち、using で参照されるが型を持たないもの
namespace Fenvilin.VSDD.CommandServer.Sdd.AccreditAuthentication { }
namespace Fenvilin.VSDD.CommandServer.Sdd.DataStore { }
namespace Fenvilin.VSDD.CommandServer.Sdd.Element { }
namespace Fenvilin.VSDD.CommandServer.Sdd.Element.Attribute { }
namespace Fenvilin.VSDD.CommandServer.Sdd.Exceptions { }
namespace Fenvilin.VSDD.CommandServer.Sdd.Sddkey { }
