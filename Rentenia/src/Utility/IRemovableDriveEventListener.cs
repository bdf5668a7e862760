using System.Windows;
using System.Windows.Interop;
using Rentenia.ViewModels;
using Microsoft.Extensions.Logging;

namespace Rentenia.Utility;

/**
 * 이동식 드라이브 삽입과 관련된 이벤트를 수신하고 처리하는 클래스.
 */
public interface IRemovableDriveEventListener
{
    /**
    * 드라이브 삽입 이벤트 수신을 시작하는 메서드.
    */
    void Start();
    
    /**
     * 드라이브 삽입 이벤트 수신을 중지하는 메서드.
     */
    void Stop();
}
