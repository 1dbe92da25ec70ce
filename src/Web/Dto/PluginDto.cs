using System;
using System.Collections.Generic;
using MelvaRa.Web.Dto.Enums;

namespace MelvaRa.Web.Dto
{
    /// <summary>Плагин</summary>
    public class PluginDto
    {
        /// <summary>Имя</summary>
        public string Name { get; set; }

        /// <summary>Опубликован-ли плагин</summary>
        public bool IsPublished { get; set; }

        /// <summary>Продукт, для которого доступен плагин</summary>
        public ProductFor ProductFor { get; set; }

        /// <summary>Доступные версии продуктов вне LanleTro для плагина</summary>
        public List<string> AvailProductExternalVersion { get; set; }

        /// <summary>Цена</summary>
        public double Price { get; set; }

        /// <summary>Версия</summary>
        public Version Version { get; set; }

        /// <summary>Доступно-ли добавление на ленту</summary>
        public bool CanAddToRibbon { get; set; }
    }
}
