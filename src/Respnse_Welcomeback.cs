using System;

namespace Network.contents
{
    /// <summary>The welcome-back reward offered to a returning player.</summary>
    [Serializable]
    public class Respnse_Welcomeback
    {
        public int reward_1;
        public int reward_1_num;
    }
}

// Namespaces GachaInfoPopup.cs and FreeLifePopup.cs import but take no type from.
namespace Network.Api { }
namespace Network.RestApi { }
namespace Network.Gateways { }
namespace Network.Client { }
