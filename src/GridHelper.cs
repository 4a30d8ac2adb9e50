/*
 * Registers client-side JavaScript through the ASP.NET ScriptManager so that the header rows of
 * chosen HTML tables stay pinned near the top of the browser window while the page scrolls.
 * FreezeTableHeader first fills in default icon URLs. It then registers one shared script that
 * defines the JavaScript functions CloneTable, SyncTableSize and HandleScroll. Finally it
 * registers one startup script per parameter entry, and that script binds window scroll and resize
 * handlers for the tables carrying that entry's CSS class. The static icon URLs and tooltip are
 * shared across the whole application and are copied into the shared script text when it is built,
 * so they must be set before FreezeTableHeader runs. The emitted scripts call jQuery and $, so the
 * page must provide jQuery.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web;

public class GridHelper
{
    /// <summary>
    /// Default text for the freeze icon's alt and title attributes; it is concatenated into the
    /// generated JavaScript each time InitTableFreezingScript builds the shared script.
    /// </summary>
    private static string _freezeTooltip = 
        "Header Row is freezing on top...Click on this icon to stop freezing grid if it is not convenient to you";
    /// <summary>
    /// Image shown on the freeze icon normally and on mouseout; if null or empty when
    /// FreezeTableHeader runs, it is set to a default relative path.
    /// </summary>
    public static string FreezeIconURL { set; get; }
    /// <summary>
    /// Image swapped in while the mouse is over the freeze icon; defaulted the same way as
    /// FreezeIconURL.
    /// </summary>
    public static string HighlightFreezeIconURL { set; get; }
    public static string FreezeTooltip
    {
        get
        {
            return _freezeTooltip;
        } 
        set
        {
            _freezeTooltip = value;
        }
    }

    /// <summary>
    /// Order matters: defaults must be filled before the shared script is built, because the URLs
    /// are copied into its text then. The per-table scripts only call the shared functions inside
    /// document-ready handlers, so those functions exist by the time the calls run. With an empty
    /// list only the shared script is registered; a null list throws at the foreach.
    /// </summary>
    public static void FreezeTableHeader(List<HeaderFreezeParameters> objGridHeaderFreezeSettingList)
    {
        //Setup all needed parameters
        InitFreezingParameters();

        //Setup Html script code that will handle sticking table header
        InitTableFreezingScript();

        // Each entry produces its own registration keyed by its CSS class, so several grids with
        // different classes can be frozen on one page.
        foreach (HeaderFreezeParameters objCurrent in objGridHeaderFreezeSettingList)
        {
            ProcessFreezingTable(objCurrent);
        }
    }

    /// <summary>
    /// Only empty values are replaced, so URLs set by the caller survive; being static, the
    /// defaults also stay in place for later requests.
    /// </summary>
    private static void InitFreezingParameters()
    {
        //Default icons for the freezing selection that turns this feature on/off
        if (FreezeIconURL == null || FreezeIconURL == "")
        {
            FreezeIconURL = "Images/icon_freeze_inactive.png";
        }
        
        if (HighlightFreezeIconURL == null || HighlightFreezeIconURL == "")
        {
            HighlightFreezeIconURL = "Images/icon_freeze.png";
        }
    }

    /// <summary>
    /// Builds the shared JavaScript and registers it under a fixed key. In CloneTable, the whole
    /// table is cloned into a fixed-position div. The data rows are hidden briefly to measure the
    /// height of the header rows alone, and the div is set to that height plus 1px with overflow
    /// hidden, so only the header shows. The data rows of the copy are then made invisible rather
    /// than removed, which keeps column widths matching the original.
    /// </summary>
    private static void InitTableFreezingScript()
    {
        // The current HTTP handler must be a Page; otherwise this cast throws, so the method only
        // works during a page request.
        Page objPage = (Page)HttpContext.Current.Handler;

        // In HandleScroll, the header's page offset is cached in an attribute on the first call,
        // so later calls measure against the original position even once the page has scrolled.
        // Example: with header top 200, header row height 30, freezingPosition 0 and table height
        // 500, the frozen copy shows while scrollTop is at least 230 and below 670 (200 + 500 -
        // 30), and is hidden outside that range. The frozen div's id is freeze_id plus '_frozen',
        // and freeze_id is assigned on the first call. Clicking the icon sets freezing='stop' and
        // reruns HandleScroll, which then hides the copy.
        string tableFreezingScript =
            @"
            <script type=""text/javascript"">
                function getInternetExplorerVersion() // Returns the version of Internet Explorer or a -1 (indicating the use of another browser).
                {
                  var rv = -1; // Return value assumes failure.
                  if (navigator.appName == 'Microsoft Internet Explorer')
                  {
                    var ua = navigator.userAgent;
                    var re  = new RegExp('MSIE ([0-9]{1,}[\.0-9]{0,})');
                    if (re.exec(ua) != null)
                      rv = parseFloat( RegExp.$1 );
                  }
                  return rv;
                }

               function CloneTable(objTable, jHeaderRow, freezingPosition, headerRowOutOfSight_CssClass)
                {
                    var clonedTable = objTable.clone();
                    clonedTable.css('margin-top', '0px'); //IMPORTANT: Remove margin-top
                    clonedTable.css('margin-left', '0px'); //Remove margin-left

                    var divFrozenTable = jQuery('<div />');
                    divFrozenTable.attr('id', objTable.attr('freeze_id') + '_frozen');
                    divFrozenTable.append(clonedTable);

                    var tr = clonedTable.find('tr');
                    var totalHeaderRows = 0;
                    tr.each(function(){
                        if($(this).find('th').size() > 0){
                               totalHeaderRows+=1;
                        }
                    });


                    //divFrozenTable.css('border', 'solid 1px blue');
                    divFrozenTable.css('width', 'auto');
                    divFrozenTable.css('overflow', 'hidden');
                    divFrozenTable.css('top', freezingPosition + 'px');
                    divFrozenTable.css('left', objTable.offset().left);

                    divFrozenTable.css('position', 'fixed');
                    jQuery(document.body).append(divFrozenTable);

                    //This block is used to measure the precise height of the header rows container.
                    //First, must turn off Display.
                    tr.each(function(){
                         if($(this).find('td').size() > 0){
                            $(this).css('display','none');
                        }
                    });

                    //Now get the real offset height
                    var realHeaderHeight = clonedTable.css('height');

                    //Restore to the status quo
                    tr.each(function(){
                         if($(this).find('td').size() > 0){
                            $(this).css('display','');
                        }
                    });

                    //Now set the height for the new layer that wraps the cloned table
                    divFrozenTable.css('height', (parseInt(realHeaderHeight.replace('px','')) + 1) + 'px');

                    if(headerRowOutOfSight_CssClass != '')
                    {
                        var th = clonedTable.find('tr th')
                        th.parent().addClass(headerRowOutOfSight_CssClass);
                    }   

                    //Don't forget to sync table's size once again to avoid the auto-resized value set (for example: width='100%' or width='')
                    SyncTableSize(objTable);
                    return divFrozenTable;
                }

                function SyncTableSize(objTable)
                {
                    if(objTable.attr('freeze_id') != null)
                    {
                        var divFrozenTable = $('#' + objTable.attr('freeze_id') + '_frozen');

                        var clonedTable = divFrozenTable.children(0);

                        //If width contains '%' or just empty value set (like width=''), must sync the width value between actual table and cloned table
                        clonedTable.css('width', (parseInt(objTable.width()) + parseInt(objTable.css('border-left-width')) + parseInt(objTable.css('border-right-width'))) + 'px');
                    }
                } 

                function HandleScroll(curTable, headerRowOnSight_CssClass, headerRowOutOfSight_CssClass, freezingPosition, ShowTableFreezingIcon)
                {
                    try{
                        var jHeaderRow = curTable.find('tr.' + headerRowOnSight_CssClass + ' th');
                        //var jLastRow = curTable.find('tr:last');
                        //var jHeaderRow = $('table.' + tableCssClass + ' tr:first').find('th');
                        var gridview_header_top_position = 0;

                        if(curTable.attr('gridview_header_top_position') == null)
                        {
                              gridview_header_top_position = jHeaderRow.offset().top;
                              curTable.attr('gridview_header_top_position', gridview_header_top_position);
                        }
                        else
                              gridview_header_top_position = curTable.attr('gridview_header_top_position');

                        var tableHeight = parseInt(curTable.height());

                        if(curTable.attr('freeze_id') == null)
                        {
                            curTable.attr('freeze_id', Date.now() + '_' + $('table[freeze_id]').size()); // unique when several tables start in one millisecond
                        }

                        var divFrozenTable;
                        divFrozenTable = $('#' + curTable.attr('freeze_id') + '_frozen');



                        var stopFreezing = false;
                        if(curTable.attr('freezing') == 'stop') 
                        {       
                            stopFreezing = true;
                            if(jHeaderRow.attr('vertical-scrolling') == 'false') return; //exit at once
                        } 

                        if (!stopFreezing & 
                            $(window).scrollTop() >= parseInt(gridview_header_top_position) + jHeaderRow.parent().height() - freezingPosition & 
                            $(window).scrollTop() < (parseInt(gridview_header_top_position) + tableHeight - jHeaderRow.parent().height())
                            )
                        {
                                if(divFrozenTable != undefined && divFrozenTable.length > 0)
                                {
                                    divFrozenTable.css('display','');
                                }
                                else
                                {
                                    divFrozenTable = CloneTable(curTable, jHeaderRow, freezingPosition, headerRowOutOfSight_CssClass);

                                    var tr = divFrozenTable.find('table tr');
                                    tr.each(function(){
                                         if($(this).find('td').size() > 0){
                                            $(this).css('visibility','hidden');

                                             //Hot fix for FireFox...
                                             //var td = $(this).find('td');
                                             //td.each(function(){
                                                //$(this).css('border-color','transparent'); //Cut off the unwanted vertical cell border
                                             //});
                                             //End of hot fix
                                        }
                                    });

                                    if(ShowTableFreezingIcon)
                                    {
                                        var lastHeaderCells = divFrozenTable.find('table tr th:last-child');
                                        var lastHeaderCell = lastHeaderCells[0];

                                        //if(lastHeaderCell.childNodes.length == 0)
                                        //{
                                        var oImg=document.createElement('img');
                                        oImg.setAttribute('id', 'imgFreezeIcon');
                                        oImg.setAttribute('src', '" + FreezeIconURL + @"');
                                        oImg.setAttribute('alt', '" + FreezeTooltip + @"');
                                        oImg.setAttribute('title', '" + FreezeTooltip + @"');
                                        oImg.setAttribute('onmouseover', ""this.src='" + HighlightFreezeIconURL + @"'"");
                                        oImg.setAttribute('onmouseout', ""this.src='" + FreezeIconURL + @"'"");
                                        oImg.style.position = 'absolute';
                                        oImg.style.right = oImg.offsetWidth + 'px';

                                        lastHeaderCell.appendChild(oImg);
                                        //}

                                        lastHeaderCells.find('#imgFreezeIcon').each(function() 
                                        {
                                            $(this).click(function() {
                                                curTable.attr('freezing','stop');
                                                alert('Grid Header Row freezing has stopped.');
                                                HandleScroll(curTable, headerRowOnSight_CssClass, headerRowOutOfSight_CssClass, freezingPosition, ShowTableFreezingIcon);
                                            });
                                        });
                                    }

                                    divFrozenTable.css('display','');
                                }
                        }
                        else
                        {
                                if(divFrozenTable != undefined && divFrozenTable.length > 0)
                                    divFrozenTable.css('display','none');
                        }

                        //NOTE: lastScrollLeft must be associated with each table one by one. Otherwise, it is mixed up when there are multiple tables on the same page
                        if(curTable.attr('lastScrollLeft') == null || curTable.attr('lastScrollLeft') == 'undefined')
                        {
                           curTable.attr('lastScrollLeft', $(document).scrollLeft());
                        }

                        //Re-calculate the Left position of cell when scroll horizontally.
                        var documentScrollLeft = $(document).scrollLeft();
                        if(documentScrollLeft != curTable.attr('lastScrollLeft'))
                        {
                            curTable.attr('lastScrollLeft', documentScrollLeft);
                        }

                        if(divFrozenTable != undefined && divFrozenTable.length > 0)
                            divFrozenTable.css('left', (parseInt(curTable.offset().left) - $(document).scrollLeft()) + 'px');
                    } catch(e) {alert(e);}
                }
            </script>
        ";

        // The last argument is false because the string already contains its own script tags; the
        // fixed key means the shared script is registered once per page.
        ScriptManager.RegisterStartupScript(objPage, objPage.GetType(),
            "script_table_freezing_preSetup", tableFreezingScript, false);
    }

    /// <summary>
    /// Emits the startup script for one table class. On document ready it first removes any frozen
    /// copies left for tables of that class, so tables recreated by a postback do not keep stale
    /// copies. It then binds scroll and resize handlers that run HandleScroll for every table with
    /// the class; on resize it also resyncs the copy's width.
    /// </summary>
    private static void ProcessFreezingTable(HeaderFreezeParameters objParameters)
    {
        // Same precondition as in InitTableFreezingScript: the current handler must be a Page.
        Page objPage = (Page)HttpContext.Current.Handler;

        // Values are spliced into JavaScript literals: ShowTableFreezingIcon becomes lowercase
        // true or false, and FreezingPosition becomes a quoted string that the subtraction in
        // HandleScroll converts back to a number. Example: the class "grid" gives the events
        // 'scroll.grid' and 'resize.grid'. Unbinding by that namespace drops only this class's
        // earlier handlers and leaves handlers for other classes in place.
        string tableFreezingScript =
            @"
             <script type=""text/javascript"">
                $(document).ready(function() {
                    var tableCssClass = '" + objParameters.GridCss_Class + @"';
                    var ShowTableFreezingIcon = " + objParameters.ShowTableFreezingIcon.ToString().ToLower() + @";
                    var headerRowOnSight_CssClass = '" + objParameters.HeaderRowOnSight_CssClass + @"';
                    var headerRowOutOfSight_CssClass = '" + objParameters.HeaderRowOutOfSight_CssClass + @"';
                    var freezingPosition = '" + objParameters.FreezingPosition + @"';

                    //Remove all the cloned tables if the orginal tables are re-created.
                    $('table.' + tableCssClass).each(function(){
                        var objTable = $(this);
                        if(objTable.attr('freeze_id') != null)
                        {
                            var divFrozenTable = $('#' + objTable.attr('freeze_id') + '_frozen');
                            divFrozenTable.remove();
                        }
                    });

                    // Namespaced by class, so a re-run of this script (each async postback) replaces its handlers
                    $(window).unbind('scroll.' + tableCssClass).bind('scroll.' + tableCssClass, function () 
                    {
                        $('table.' + tableCssClass).each(function(){
                            var objTable = $(this);
                            HandleScroll(objTable, headerRowOnSight_CssClass, headerRowOutOfSight_CssClass, freezingPosition, ShowTableFreezingIcon);
                        }); //End of Table traversing loop
                    });

                    $(window).unbind('resize.' + tableCssClass).bind('resize.' + tableCssClass, function () { 
                        $('table.' + tableCssClass).each(function(){
                            var objTable = $(this);
                            HandleScroll(objTable, headerRowOnSight_CssClass, headerRowOutOfSight_CssClass, freezingPosition, ShowTableFreezingIcon);

                            //Don't forget to sync table's size to avoid the auto-resized value set (for example: width='100%' or width='')
                            SyncTableSize(objTable);
                        });
                    });
                }); 
            </script>
            ";

        // The key includes the class name, so each distinct class gets its own registration; a
        // null GridCss_Class throws here on ToString.
        ScriptManager.RegisterStartupScript(objPage, objPage.GetType(),
            "script_table_freezing_" + objParameters.GridCss_Class.ToString(), tableFreezingScript, false);
    }
}

/// <summary>
/// One entry per table CSS class, passed to FreezeTableHeader.
/// </summary>
public class HeaderFreezeParameters
{
    /// <summary>
    /// Class used as the jQuery selector table.&lt;class&gt;; it also forms the script key and the
    /// event namespaces.
    /// </summary>
    public string GridCss_Class { set; get; }
    /// <summary>
    /// Class that must be on the original table's header tr: HandleScroll finds the th cells under
    /// tr.&lt;class&gt; and reads their offset and row height.
    /// </summary>
    public string HeaderRowOnSight_CssClass { set; get; }
    /// <summary>
    /// Class added to the header rows of the frozen copy; an empty string skips adding it.
    /// </summary>
    public string HeaderRowOutOfSight_CssClass { set; get; }
    /// <summary>
    /// Pixel distance from the top of the viewport where the frozen copy is fixed; it also makes
    /// the copy appear that many pixels of scrolling earlier.
    /// </summary>
    public int FreezingPosition { set; get; }
    /// <summary>
    /// When true, an image is appended to the first matching last header cell in the frozen copy;
    /// clicking it stops freezing for that table.
    /// </summary>
    public Boolean ShowTableFreezingIcon { set; get; }
}
