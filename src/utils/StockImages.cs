using System.Windows.Forms;
using ElraNo.Resources;

namespace ElraNo.net.obteren.arrow.utils
{
    public class StockImages
    {

        private static ImageList treeBitmaps;

        public enum BITMAPS
        {
            SERVER,                 // server (local or remote)
            DATABASE,               // database
            TABLES,                 // icon for the list of tables or views
            TABLE,                  // table 
            VIEWS,                  // icon for the list of tables or views
            VIEW, 					// view
            STOREDPROCEDURES,       // icon for the list of storedprocedures
            STOREDPROCEDURE, 		// storedprocedure
            COLUMN, 				// column
            XML_DATABASE, 			// xml database
            ELEMENT, 				// xml element
            ATTRIBUTE, 				// xml attribute
            ERROR, 					// error message
            BEANS, 					// group of beans
            BEAN, 					// bean
            DATA, 					// databound image
            TEXT, 					// data binding as text
            QUERIES,                // icon for the list of queries
            QUERY,                  // query
            FOREACHS,               // icon for the list of foreachs
            FOREACH,                // foreach
            SETS,                   // icon for the list of sets
            SET,                    // set
            VAR,                    // var
            VARSTATS,               // var
            CHART,                  // chart
            MATRIX,                 // matrix
            MATRIX_COLUMN,          // matrix column
            MATRIX_ROW,             // matrix row
            INFORMATION,            // information
            SORT,                   // sort
            FILTER,                 // filter
            JOIN,                   // join
            SORT_ASC,               // sort ascending
            SORT_DESC,              // sort descending
            FILTER_GROUP,           // filter group
            FILTER_OP,              // filter op
            TAG_FOLDER_CLOSED,      // tag folder for tag manager (closed)
            TAG_FOLDER_OPENED,      // tag folder for tag manager (opened)
            TAG_TABLE,              // table tag for tag manager
            TAG_CHART,              // chart tag for tag manager
            TAG_FOR_EACH,           // for_each tag for tag manager
            TAG_END_FOR_EACH,       // end_for_each tag for tag manager
            TAG_FUNCTION,           // function tag for tag manager
            TAG_IF,                 // if tag for tag manager
            TAG_ELSE,               // else tag for tag manager
            TAG_END_IF,             // end_if tag for tag manager
            TAG_IMPORT,             // import tag for tag manager
            TAG_LINK,               // link tag for tag manager
            TAG_END_LINK,           // end_link tag for tag manager
            TAG_OUT,                // out tag for tag manager
            TAG_QUERY,              // query tag for tag manager
            TAG_SET,                // set tag for tag manager
            TAG_GAUGE,              // gauge tag for tag manager
            SWITCHES,               // switch folder
            SWITCH,                 // switch tag
            CASE,                   // switch header
            END_SWITCH,             // end switch
            FUNNEL_ADD,             // funnel w/ +
            FUNNEL_DELETE,          // funnel w/ -
            SORT_ASCENDING,         // sort ascending
            SORT_DESCENDING,        // sort descending
            SEARCH,                 // view (magnifying glass)
            FUNNEL_LIST,            // funnel w/ list
            TAG_DRILL_DOWN,         // drill_down tag for tag manager
            TAG_END_DRILL_DOWN,     // end_drill_down tag for tag manager
            DATASET_PRIMARY_KEY,    // primary key in a dataset
            BREAKPOINT,             // breakpoint marker for JavaScript debugger
            DOC_BITMAP,             // bitmap in document outline tree
            DOC_TEXT = TEXT,        // text in a doc's outline tree
            DOC_CHART = CHART,      // chart in a doc's outline tree
            DOC_TABLE = DOC_BITMAP + 1, // table in a doc's outline tree
            DOC_ROW,                // row of a table in a doc's outline tree
            DOC_CELL,               // cell of a row of a table in a doc's outline tree
            DOC_PARAGRAPH,          // paragraph in a doc's outline tree
            DOC_TEXTBOX = DOC_PARAGRAPH, // textbox in a doc's outline tree
            ODATA,                   // odata server
            ODATA_SERVICE,           // odata service
            ODATA_ENTITY_SET,        // odata entityset
            ODATA_NAVIGATION,        // odata navigation property
            ODATA_COMPLEX_PROPERTY,  // odata complex property
            ODATA_PROPERTY,          // odata property
            JSON,                    // json
            ARRAY_BRACKETS,          // array of json objects
            MONGODB_LOGO,            // mongodb server
            SFORCE_LOGO,             // Salesforce server
            NUMERIC_COLUMN,         // column with a numeric data type
            STRING_COLUMN,          // column with a string data type
            DATE_COLUMN,            // column with a date data type
            BINARY_COLUMN,          // column with a binary data type
            BOOLEAN_COLUMN,         // column with a boolean date type
            CURRENCY_COLUMN         // column with a currency data type
        };

        public static int TagIndex(global::net.obteren.tags.BaseTag tag)
        {
            return TagIndex(tag.getXmlType());
        }

        public static int TagIndex(int xmlType)
        {
            switch (xmlType)
            {
                case 15:
                    return (int)BITMAPS.TAG_CHART;
                case 6:
                    return (int)BITMAPS.TAG_FOR_EACH;
                case 2:
                    return (int)BITMAPS.TAG_END_FOR_EACH;
                case 8:
                    return (int)BITMAPS.TAG_IF;
                case 1:
                    return (int)BITMAPS.TAG_ELSE;
                case 3:
                    return (int)BITMAPS.TAG_END_IF;
                case 9:
                    return (int)BITMAPS.TAG_IMPORT;
                case 10:
                    return (int)BITMAPS.TAG_LINK;
                case 4:
                    return (int)BITMAPS.TAG_END_LINK;
                case 12:
                    return (int)BITMAPS.TAG_OUT;
                case 11:
                    return (int)BITMAPS.TAG_QUERY;
                case 14:
                    return (int)BITMAPS.TAG_SET;
                case 21:
                    return (int)BITMAPS.SWITCH;
                case 23:
                    return (int)BITMAPS.CASE;
                case 22:
                    return (int)BITMAPS.END_SWITCH;
                case 24:
                    return (int)BITMAPS.TAG_DRILL_DOWN;
                case 25:
                    return (int)BITMAPS.TAG_END_DRILL_DOWN;
                default:
                    return (int)BITMAPS.TEXT;
            }
        }

        public static int ColTypeToImageIndex(global::net.obteren.utils.ado.WrColumn ColumnElement)
        {
            if (ColumnElement == null)
                return (int)BITMAPS.MATRIX_COLUMN;
            else if (ColumnElement.IsDateType)
                return (int)BITMAPS.DATE_COLUMN;
            else if (ColumnElement.IsCurrencyType)
                return (int)BITMAPS.CURRENCY_COLUMN;
            else if (ColumnElement.IsNumericType)
                return (int)BITMAPS.NUMERIC_COLUMN;
            else if (ColumnElement.IsStringType || ColumnElement.IsObjectType)
                return (int)BITMAPS.STRING_COLUMN;
            else if (ColumnElement.IsBinaryType)
                return (int)BITMAPS.BINARY_COLUMN;
            else if (ColumnElement.IsBooleanType)
                return (int)BITMAPS.BOOLEAN_COLUMN;
            else
                return (int)BITMAPS.MATRIX_COLUMN;
        }

        public static int MetaDataElementToImageIndex(ObterenInterfaces.net.obteren.datasource.MetaDataElement ColumnElement)
        {
            if (ColumnElement == null)
                return (int)BITMAPS.COLUMN;
            else if (ColumnElement.IsDataDate)
                return (int)BITMAPS.DATE_COLUMN;
            else if (ColumnElement.IsDataCurrency)
                return (int)BITMAPS.CURRENCY_COLUMN;
            else if (ColumnElement.IsDataNumber)
                return (int)BITMAPS.NUMERIC_COLUMN;
            else if (ColumnElement.IsDataString)
                return (int)BITMAPS.STRING_COLUMN;
            else if (ColumnElement.IsDataBlob)
                return (int)BITMAPS.BINARY_COLUMN;
            else if (ColumnElement.IsDataBoolean)
                return (int)BITMAPS.BOOLEAN_COLUMN;
            else
                return (int)BITMAPS.COLUMN;
        }

        public static ImageList TreeImages()
        {
            if (treeBitmaps == null)
            {
                treeBitmaps = new ImageList
                    {
                        ImageSize = new System.Drawing.Size(16, 16),
                        ColorDepth = ColorDepth.Depth32Bit
                    };
                treeBitmaps.Images.Add(CommonBitmaps.dt_server);
                treeBitmaps.Images.Add(CommonBitmaps.dt_data);
                treeBitmaps.Images.Add(CommonBitmaps.dt_tables);
                treeBitmaps.Images.Add(CommonBitmaps.dt_table);
                treeBitmaps.Images.Add(CommonBitmaps.dt_tables);
                treeBitmaps.Images.Add(CommonBitmaps.dt_table_view);
                treeBitmaps.Images.Add(CommonBitmaps.dt_tables);
                treeBitmaps.Images.Add(CommonBitmaps.dt_table_refresh);
                treeBitmaps.Images.Add(CommonBitmaps.dt_column);
                treeBitmaps.Images.Add(CommonBitmaps.dt_server);
                treeBitmaps.Images.Add(CommonBitmaps.dt_xml_element);
                treeBitmaps.Images.Add(CommonBitmaps.dt_xml_attribute);
                treeBitmaps.Images.Add(CommonBitmaps.dt_warning);
                treeBitmaps.Images.Add(CommonBitmaps.dt_jar_bean);
                treeBitmaps.Images.Add(CommonBitmaps.dt_coffeebean);
                treeBitmaps.Images.Add(CommonBitmaps.dt_document_text);
                treeBitmaps.Images.Add(CommonBitmaps.dt_document_text);
                treeBitmaps.Images.Add(CommonBitmaps.dt_row_preferences);
                treeBitmaps.Images.Add(CommonBitmaps.dt_row);
                treeBitmaps.Images.Add(CommonBitmaps.dt_folder_into);
                treeBitmaps.Images.Add(CommonBitmaps.dt_scroll_replace);
                treeBitmaps.Images.Add(CommonBitmaps.dt_folder_add);
                treeBitmaps.Images.Add(CommonBitmaps.dt_add2);
                treeBitmaps.Images.Add(CommonBitmaps.dt_folder_window);
                treeBitmaps.Images.Add(CommonBitmaps.dt_folder_preferences);
                treeBitmaps.Images.Add(CommonBitmaps.dt_chart);
                treeBitmaps.Images.Add(CommonBitmaps.dt_matrix);
                treeBitmaps.Images.Add(CommonBitmaps.dt_matrix_column);
                treeBitmaps.Images.Add(CommonBitmaps.dt_matrix_row);
                treeBitmaps.Images.Add(CommonBitmaps.dt_info);
                treeBitmaps.Images.Add(CommonBitmaps.wiz_sort);
                treeBitmaps.Images.Add(CommonBitmaps.wiz_filter);
                treeBitmaps.Images.Add(CommonBitmaps.wiz_join);
                treeBitmaps.Images.Add(CommonBitmaps.wiz_sort_ascending);
                treeBitmaps.Images.Add(CommonBitmaps.wiz_sort_descending);
                treeBitmaps.Images.Add(CommonBitmaps.wiz_filter_group);
                treeBitmaps.Images.Add(CommonBitmaps.wiz_filter_op);
                treeBitmaps.Images.Add(CommonBitmaps.tag_folder_closed);
                treeBitmaps.Images.Add(CommonBitmaps.tag_folder);
                treeBitmaps.Images.Add(CommonBitmaps.tag_table);
                treeBitmaps.Images.Add(CommonBitmaps.tag_16_chart);
                treeBitmaps.Images.Add(CommonBitmaps.tag_foreach);
                treeBitmaps.Images.Add(CommonBitmaps.tag_endforeach);
                treeBitmaps.Images.Add(CommonBitmaps.tag_function);
                treeBitmaps.Images.Add(CommonBitmaps.tag_if);
                treeBitmaps.Images.Add(CommonBitmaps.tag_else);
                treeBitmaps.Images.Add(CommonBitmaps.tag_endif);
                treeBitmaps.Images.Add(CommonBitmaps.tag_16_import);
                treeBitmaps.Images.Add(CommonBitmaps.tag_link);
                treeBitmaps.Images.Add(CommonBitmaps.tag_endlink);
                treeBitmaps.Images.Add(CommonBitmaps.tag_16_out);
                treeBitmaps.Images.Add(CommonBitmaps.tag_query);
                treeBitmaps.Images.Add(CommonBitmaps.tag_set);
                treeBitmaps.Images.Add(CommonBitmaps.tag_gauge);
                treeBitmaps.Images.Add(CommonBitmaps.dt_element_new);
                treeBitmaps.Images.Add(CommonBitmaps.dt_element_next);
                treeBitmaps.Images.Add(CommonBitmaps.dt_element_run);
                treeBitmaps.Images.Add(CommonBitmaps.dt_element_previous);
                treeBitmaps.Images.Add(CommonBitmaps.funnel_add);
                treeBitmaps.Images.Add(CommonBitmaps.funnel_delete);
                treeBitmaps.Images.Add(CommonBitmaps.sort_ascending);
                treeBitmaps.Images.Add(CommonBitmaps.sort_descending);
                treeBitmaps.Images.Add(CommonBitmaps.view);
                treeBitmaps.Images.Add(CommonBitmaps.funnel_preferences);
                treeBitmaps.Images.Add(CommonBitmaps.flash);
                treeBitmaps.Images.Add(CommonBitmaps.flash_up);
                treeBitmaps.Images.Add(CommonBitmaps.dt_pin_blue);                  // DATASET_PRIMARY_KEY
                treeBitmaps.Images.Add(CommonBitmaps.breakpoint_down);              // BREAKPOINT
                treeBitmaps.Images.Add(CommonBitmaps.photo_scenery_16);             // DOC_BITMAP
                treeBitmaps.Images.Add(CommonBitmaps.table_sql);                    // DOC_TABLE
                treeBitmaps.Images.Add(CommonBitmaps.table_selection_row);          // DOC_ROW
                treeBitmaps.Images.Add(CommonBitmaps.table_selection_cell);         // DOC_CELL
                treeBitmaps.Images.Add(CommonBitmaps.text_align_left);              // DOC_PARAGRAPH, DOC_TEXTBOX
                treeBitmaps.Images.Add(CommonBitmaps.OData);                        // ODATA
                treeBitmaps.Images.Add(CommonBitmaps.server_network);               // ODATA_SERVICE
                treeBitmaps.Images.Add(CommonBitmaps.dt_folder_window);             // ODATA_ENTITY_SET
                treeBitmaps.Images.Add(CommonBitmaps.node);                         // ODATA_NAVIGATION
                treeBitmaps.Images.Add(CommonBitmaps.windows);                      // ODATA_COMPLEX_PROPERTY
                treeBitmaps.Images.Add(CommonBitmaps.window);                       // ODATA_PROPERTY
                treeBitmaps.Images.Add(CommonBitmaps.JSON_logo);                    // JSON
                treeBitmaps.Images.Add(CommonBitmaps.dt_array_brackets);            // ARRAY_BRACKETS
                treeBitmaps.Images.Add(CommonBitmaps.mongodb_logo);                 // MONGODB_LOGO
                treeBitmaps.Images.Add(CommonBitmaps.SForce_logo);                  // SFORCE_LOGO
                treeBitmaps.Images.Add(CommonBitmaps.SelectTableColumnNumer_32x32); // NUMERIC_COLUMN
                treeBitmaps.Images.Add(CommonBitmaps.SelectColumnString_32x32);     // STRING_COLUMN
                treeBitmaps.Images.Add(CommonBitmaps.MonthView_32x32);              // DATE_COLUMN
                treeBitmaps.Images.Add(CommonBitmaps.Image_32x32);                  // BINARY_COLUMN
                treeBitmaps.Images.Add(CommonBitmaps.CheckBox_32x32);               // BOOLEAN_COLUMN
                treeBitmaps.Images.Add(CommonBitmaps.Currency2_32x32);              // CURRENCY_COLUMN
            }

            return treeBitmaps;
        }

        private static ImageList nodeTypeTreeBitmaps;

        public static ImageList NodeTypeTreeImages()
        {
            if (nodeTypeTreeBitmaps == null)
            {
                nodeTypeTreeBitmaps = new ImageList
                    {
                        ImageSize = new System.Drawing.Size(16, 16),
                        ColorDepth = ColorDepth.Depth32Bit
                    };
                nodeTypeTreeBitmaps.Images.Add(CommonBitmaps.node);
                nodeTypeTreeBitmaps.Images.Add(CommonBitmaps.dt_tables);
                nodeTypeTreeBitmaps.Images.Add(CommonBitmaps.dt_table);
                nodeTypeTreeBitmaps.Images.Add(CommonBitmaps.dt_column);
                nodeTypeTreeBitmaps.Images.Add(CommonBitmaps.node);
                nodeTypeTreeBitmaps.Images.Add(CommonBitmaps.dt_xml_attribute);
                nodeTypeTreeBitmaps.Images.Add(CommonBitmaps.dt_warning);
                nodeTypeTreeBitmaps.Images.Add(CommonBitmaps.dt_info);
                nodeTypeTreeBitmaps.Images.Add(CommonBitmaps.sel_value);
            }
            return nodeTypeTreeBitmaps;
        }

    }
}
