// Stand-in for Unity's UnityEngine.UI and the ML-Agents namespaces that the scripts name in their usings.
namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        /// <summary>
        /// Setting text here only stores it; Unity's Text also marks itself for redraw.
        /// </summary>
        public string text;
    }
}

namespace Unity.MLAgents { }
namespace Unity.MLAgents.Sensors { }
namespace Unity.MLAgents.Demonstrations { }
namespace Unity.MLAgents.Policies { }
