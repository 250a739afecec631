using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A report as it is handed to the client for viewing: a header block, the default page's
    /// sections and any named pages, each section holding columns and rows of styled cells. A
    /// report that is downloaded as a file carries the file's bytes and name instead.
    /// </summary>
    public class ReportModel
    {
        #region Types

        /// <summary>
        /// What a row or cell links to in the client.
        /// </summary>
        public enum EntityTypeEnum
        {
            UNDEFINED,
            None,
            Unknown,
            GroupingTotal
        }

        public class Page
        {
            public string Name { get; set; }
            public List<Section> Sections { get; set; } = new List<Section>();
        }

        public class Section
        {
            public List<Column> Columns { get; set; } = new List<Column>();
            public List<Row> Rows { get; set; } = new List<Row>();
        }

        public class Column
        {
            public string Text { get; set; }
            public ColStyle Style { get; set; } = new ColStyle();
        }

        public class Row
        {
            public int EntityID { get; set; }
            public EntityTypeEnum EntityType { get; set; }
            public List<Cell> Cells { get; set; } = new List<Cell>();
            public List<Row> SubRows { get; set; } = new List<Row>();
            public RowStyle Style { get; set; } = new RowStyle();
        }

        public class Cell
        {
            public string Text { get; set; }
            public int EntityID { get; set; }
            public EntityTypeEnum EntityType { get; set; }
            public CellStyle Style { get; set; } = new CellStyle();
        }

        /// <summary>
        /// The font and colours that a column, row or cell style carries.
        /// </summary>
        public class TextStyle
        {
            public bool Bold { get; set; }
            public bool Underline { get; set; }
            public string BackColor { get; set; }
            public string FontColor { get; set; }
            public int FontSize { get; set; }
        }

        public class ColStyle : TextStyle
        {
            public int Angle { get; set; }
            public int Width { get; set; }
            public int MergeCols { get; set; }
            public List<int> MergedWidths { get; set; }
            public string Alignment { get; set; }
            public bool Sticky { get; set; }
        }

        public class RowStyle : TextStyle
        {
            public int Height { get; set; }
            public bool Sticky { get; set; }
        }

        public class CellStyle : TextStyle
        {
            public int MergeCols { get; set; }
            public string Alignment { get; set; }
            public string NumberFormat { get; set; }
        }

        #endregion

        #region Properties

        public string Header { get; set; }
        public List<string> SubHeaders { get; set; } = new List<string>();
        public List<string> Description { get; set; } = new List<string>();
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public bool ExcludeGeneratedForText { get; set; }
        public string DateGenerated { get; set; }
        public bool HideDefaultPage { get; set; }
        public bool Oversize { get; set; }
        public List<Section> Sections { get; set; } = new List<Section>();
        public List<Page> Pages { get; set; } = new List<Page>();
        public byte[] Spreadsheet { get; set; }
        public string FileName { get; set; }

        #endregion

        #region Constructors

        public ReportModel()
        {
        }

        public ReportModel(string pHeader, List<string> pSubHeaders, List<string> pDescription, DateTime pStartDate, DateTime pEndDate, bool pExcludeGeneratedForText)
        {
            Header = pHeader;
            SubHeaders = pSubHeaders ?? new List<string>();
            Description = pDescription ?? new List<string>();
            StartDate = pStartDate;
            EndDate = pEndDate;
            ExcludeGeneratedForText = pExcludeGeneratedForText;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds a section to the default page.
        /// </summary>
        public void AddSection(Section pSection)
        {
            Sections.Add(pSection);
        }

        /// <summary>
        /// Adds a section to the named page, creating the page the first time its name is used.
        /// </summary>
        public void AddPage(string pName, Section pSection)
        {
            var page = Pages.Find(p => p.Name == pName);
            if (page == null)
            {
                page = new Page { Name = pName };
                Pages.Add(page);
            }
            page.Sections.Add(pSection);
        }

        #endregion
    }
}
