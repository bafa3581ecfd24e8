// Stand-in for Unity IAP (UnityEngine.Purchasing), a billing service: the game only names the namespace.
namespace UnityEngine.Purchasing { }
