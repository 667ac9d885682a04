using Galvira.FinCore;
using Galvira.FinModel;

namespace Galvira.FinModel
{
}
