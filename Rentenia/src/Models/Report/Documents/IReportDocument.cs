using System.Collections.ObjectModel;
using Rentenia.Models.Data;
using QuestPDF.Infrastructure;

/**
 * PDF 보고서 생성에 필요한 메서드를 정의하는 인터페이스.
 */
namespace Rentenia.Models.Report.Documents
{
    /// <summary>
    /// A QuestPDF document that also supplies the keys and item data for a report.
    /// </summary>
    public interface IReportDocument : IDocument
    {
        /**
         * ReportDocument에 ReportContent를 설정하는 메서드.
         */
        void SetReportContent(ReportContent reportContent);
        /**
         * Canvas의 영역에 표시할 ReportContentItem의 키 리스트를 가져오는 메서드.
         */
        List<ReportItemMeta> GetReportItemKeys();
        
        /**
         * ReportDocument에 표시할 테이블 데이터의 키를 가져오는 메서드.
         */
        List<ReportItemMeta> GetReportItemSummaryKeys();
        
        /**
         * ReportDocument에 표시할 ReportContentItem을 생성하는 메서드.
         */
        Dictionary<string,string> GenerateReportItems(ModuleConfigBase moduleConfig, string resultPath);

        /**
         * Summary를 다시 계산해서 갱신하는 메서드
         */
        void RefreshReportItemSummary(ObservableCollection<ReportContentItem> reportContentItems, ReportContentItemTableNames param);
    }
}
