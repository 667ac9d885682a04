using Galvira.FinCore;
using Galvira.FinModel;
