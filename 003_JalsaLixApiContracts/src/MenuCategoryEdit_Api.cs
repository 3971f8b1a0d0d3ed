/*
 * Holds the editable form of a menu category: active and visible flags, a layout given by columns,
 * rows and pages, optional colour, profile, display group and image references, and the category's
 * buttons as a list of MenuButton_Api.
 */
using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    public class MenuCategoryEdit_Api
    {
        public Guid category_id { get; set; }
        public string category_name { get; set; }
        public string category_descr { get; set; }
        public bool category_is_active { get; set; }
        public bool category_is_visible { get; set; }
        public int category_columns { get; set; }
        public int category_rows { get; set; }
        public int category_pages { get; set; }
        /// <summary>
        /// category_backcolor is a nullable int, so an unset colour (null) can be told apart from a
        /// colour value of 0.
        /// </summary>
        public int? category_backcolor { get; set; }
        public Guid? category_secprofile_id { get; set; }
        public Guid? category_displaygroup_id { get; set; }
        public Guid? category_image_id { get; set; }
        public List<MenuButton_Api> category_buttons { get; set; }
    }
}
