/*
 * Keeps one shared KeySoundManager, made when the type is first used; the private constructor
 * stops other code from making more.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Windows.Controls;
using System.Windows.Threading;
using Yukarinette.Data;
using Yukarinette.Panel.Component;


namespace Yukarinette.Manager
{
    public class KeySoundManager
    {
      private KeySoundManager()
      {

      }      
      public static KeySoundManager Instance
      {
        get;
        protected set;
      } = new KeySoundManager();

    }
}
