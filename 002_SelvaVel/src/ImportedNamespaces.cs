// Namespaces that windows import (MCWindowVAOpBasicNabla: MCNumerics, MCPhysics;
// MCWindowFileOptions: SelvaVel.Properties) without using a type from them.
namespace MCNumerics { }
namespace MCPhysics { }
namespace SelvaVel.Properties { }
