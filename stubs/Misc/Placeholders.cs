// Stand-in for plug-in namespaces that src only imports (`using`) and never calls: one placeholder type each.
namespace Spine.Unity { internal sealed class SpinePlaceholder { } }
namespace DarkTonic.MasterAudio { internal sealed class MasterAudioPlaceholder { } }
namespace EasyMobile { internal sealed class EasyMobilePlaceholder { } }
namespace SimpleJSON { internal sealed class SimpleJSONPlaceholder { } }
namespace Hellmade.Sound { internal sealed class HellmadeSoundPlaceholder { } }
namespace Google { internal sealed class GooglePlaceholder { } }
namespace Coffee.UIEffects { internal sealed class UIEffectsPlaceholder { } }
namespace CandyCoded.HapticFeedback { internal sealed class HapticFeedbackPlaceholder { } }
namespace Tadpole.NetworkModule.MessagePack { internal sealed class MessagePackPlaceholder { } }
