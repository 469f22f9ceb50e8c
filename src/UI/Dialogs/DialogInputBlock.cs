using UnityEngine;

using Jotunn.Managers;

namespace SkillsReworked.UI.Dialogs
{
  /// <summary>Blocks game input while any dialog carrying this component is open;
  /// open dialogs are counted, so the block is released only after the last closes.</summary>
  internal sealed class DialogInputBlock : MonoBehaviour
  {
    private static int _open;
    private static bool _blocked;
    private static int _answeredFrame = -1;

    /// <summary>True while a dialog is open and through the frame in which the last
    /// one closed.</summary>
    public static bool IsBlocking
    {
      // The frame check keeps the block reported through the closing frame even after the count
      // reaches zero.
      get { return _open > 0 || Time.frameCount <= _answeredFrame; }
    }

    private void OnEnable()
    {
      _open++;
      // Only the first open dialog calls BlockInput, so nested dialogs never stack blocks.
      if (_blocked)
        return;
      _blocked = true;
      GUIManager.BlockInput(true);
    }

    private void OnDisable()
    {
      // Clamping keeps an extra disable from driving the count negative and wedging the block.
      _open = Mathf.Max(0, _open - 1);
      if (_open > 0 || !_blocked)
        return;

      // Holding the block one frame longer keeps the click that closed the dialog
      // from also reaching whatever lies beneath it.
      _answeredFrame = Time.frameCount;
      // Without Game.instance there is no coroutine host, so the block is released at once.
      if (Game.instance != null)
        Game.instance.StartCoroutine(ReleaseNextFrame());
      else
        Release();
    }

    /// <summary>Releases the input block on the next frame if no dialog has opened
    /// in the meantime.</summary>
    private static System.Collections.IEnumerator ReleaseNextFrame()
    {
      yield return null;
      // A dialog opened during the wait keeps the block it already holds.
      if (_open == 0)
        Release();
    }

    private static void Release()
    {
      if (!_blocked)
        return;
      _blocked = false;
      GUIManager.BlockInput(false);
    }
  }
}
