using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.utils;

namespace com.fenbenix.td.prerequisits {
    #region Prerequisite base

    /// <summary>
    /// Базовый класс для класса проверок
    /// </summary>
    [Serializable]
    public class BasePrerequisite {
        /// <summary>
        /// Метод проверок, в базовом классе просто проверяем, что аргумент не null
        /// </summary>
        /// <param name="args">параметризующий объект</param>
        /// <returns>результат теста</returns>
        public virtual bool Confirm(object args) {
            // Leaf checks that override Confirm do not call this base version, so for them a null
            // argument is not rejected here.
            return args != null;
        }
    }
    #endregion

    #region Containers

    /// <summary>
    /// Класс, для накопления проверок и объединения их по and/xor/or;
    /// </summary>
    public class PrerequisiteContainer : BasePrerequisite {
        /// <summary>
        /// Item list
        /// </summary>
        public List<BasePrerequisite> Items;

        /// <summary>
        /// Constructor
        /// </summary>
        public PrerequisiteContainer() {
            // Items starts empty; an empty container confirms false, not true, so an empty "and"
            // block fails.
            Items = new List<BasePrerequisite>();
        }

        /// <summary>
        /// Logic type
        /// </summary>
        public LogicTypes Logic { get; set; }

        /// <summary>
        /// Overload base method
        /// </summary>
        /// <param name="args">fake</param>
        /// <returns>test result</returns>
        public override bool Confirm(object args) {
            // если список проверок не пустой
            if (Items != null && Items.Count > 0) {
                // если одна проверка, то ничего не делаем, возвращаем результат sub проверки
                if (Items.Count == 1)
                    return Items[0].Confirm(args);
                // если больше, то смотрм log.
                switch (Logic) {
                    // для логического И
                    case LogicTypes.AND:
                        // проверяем все sub вверки, если одна не верна, выходим, возвращаем false
                        foreach (var prerequisite in Items)
                            if (!prerequisite.Confirm(args))
                                return false;
                        // результат все проверки верны - возвращаем true
                        return true;
                    // для логического ИЛИ
                    case LogicTypes.OR:
                        // проверяем все sub проверки, если одна верна, выходим, возвращаем true
                        foreach (var prerequisite in Items)
                            if (prerequisite.Confirm(args))
                                return true;
                        // если все проверки оказались ложными - возвращаем тоже false;
                        return false;
                    // для логического Исключающего ИЛИ
                    case LogicTypes.XOR:
                        // сравниваем результаты первой и второй проверки, возвращаем true, если они различаются
                        return Items[0].Confirm(args) != Items[1].Confirm(args);
                }
            }
            // если список проверок был пуст или тип логики неизвестен, возвращаем false
            return false;
        }
    }
    #endregion

    #region PrerequisiteSL

    /// <summary>
    /// Сериализуемый класс с проверками
    /// </summary>
    [Serializable]
    public class PrerequisiteSL: BasePrerequisite, IXmlSerializable {
        /// <summary>
        /// Constructor
        /// </summary>
        public PrerequisiteSL() {
            Description = string.Empty;
            Prerequisite = new BasePrerequisite();
        }

        /// <summary>
        /// Поле для описания данной проверки - не используется внутри, но дает возможность дать имя проверки для показа
        /// в случае проблем с ее выполнением и т.д.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Корневая проверка (или контейнер с проверками) данного объкта
        /// </summary>
        public BasePrerequisite Prerequisite { get; private set; }

        /// <summary>
        /// Overriden method
        /// </summary>
        /// <param name="args">owner</param>
        /// <returns>test result</returns>
        public override bool Confirm(object args) {
            // A PrerequisiteSL whose root failed to parse, so that ParsePrerequisite returned
            // null, always confirms false.
            return Prerequisite != null && Prerequisite.Confirm(args);
        }

        /// <summary>
        /// Deprecated method
        /// </summary>
        /// <returns></returns>
        public XmlSchema GetSchema() {
            // A null schema is the usual return for IXmlSerializable; the layout is defined only
            // by ReadXml and WriteXml below.
            return null;
        }

        /// <summary>
        /// Read serialized xml node
        /// </summary>
        /// <param name="reader">reader for restore data</param>
        public void ReadXml(XmlReader reader) {
            // подтверждаем, что находимся в нуле
            reader.MoveToContent();
            // создаем документ и преобразуем его из ноды, предварительно получив ее полностью
            var document = new XmlDocument();
            // ReadOuterXml consumes the whole element and moves the reader past it, so the outer
            // serializer continues with the next sibling.
            document.LoadXml(reader.ReadOuterXml());
            // получаем первую ноду из документа
            var commonNode = document.FirstChild;
            // если она вообще существует
            if (commonNode != null) {
                // Every element child that is not "description" replaces Prerequisite, so with several
                // rule children only the last one is kept.
                foreach (XmlNode subNode in commonNode) {
                    switch (subNode.Name) {
                        // если описание - присваиваем
                        case "description":
                            Description = subNode.InnerText;
                            break;
                        // иначе - запрашиваем блок проверок
                        default:
                            // An unknown tag makes ParsePrerequisite return null, and the
                            // PrerequisiteSL then confirms false.
                            if (subNode.NodeType == XmlNodeType.Element)
                                Prerequisite = ParsePrerequisite(subNode);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Parse property prerequisite node
        /// </summary>
        /// <param name="node">prerequisite node</param>
        /// <returns>parse result</returns>
        private PropertyPrerequisite ParsePropertyPrerequisite(XmlNode node) {
            // создаем объект проверки свойства
            var prerequisite = new PropertyPrerequisite();
            // пытаемся разобрать аттрибут типа:
            var attr = node.Attributes["type"];
            // An unknown compare type falls back to Equals silently instead of failing the whole
            // read.
            if (attr != null)
                try {
                    // пытаемся разобрать его в нужное свойство
                    prerequisite.CompareType = (CompareTypes)Enum.Parse(typeof(CompareTypes), attr.Value);
                } catch {
                    // ставим значение по-умолчанию
                    prerequisite.CompareType = CompareTypes.Equals;
                }
            // пытаемся разобрать аттрибут свойства
            attr = node.Attributes["property"];
            // A missing property attribute leaves PropertyName null, which makes the check test
            // the argument object itself.
            if (attr != null)
                prerequisite.PropertyName = attr.Value;
            // пытаемся разобрать аттрибут значения
            attr = node.Attributes["value"];
            // A missing value attribute leaves Value null, which numeric and boolean parsing later
            // reject, so the check confirms false.
            if (attr != null)
                prerequisite.Value = attr.Value;
            // возвращаем результат
            return prerequisite;
        }

        /// <summary>
        /// Parse collection prerequisite node
        /// </summary>
        /// <param name="node">container node</param>
        /// <returns>parse result</returns>
        private CollectionPrerequisite ParseCollectionPrerequisite(XmlNode node) {
            // создаем объект проверки на колекции
            var prerequisite = new CollectionPrerequisite();
            // устанавливаем тип в зависимости от имени ноды
            if (node.Name == "if_any")
                prerequisite.SelectType = SelectTypes.Any;
            else
                prerequisite.SelectType = SelectTypes.All;
            // пытаемся разобрать аттрибут имени колекции
            var attr = node.Attributes["collection"];
            // A missing collection attribute makes the check treat the argument itself as the
            // collection.
            if (attr != null)
                prerequisite.CollectionName = attr.Value;
            // смотрим подноды
            foreach (XmlNode subNode in node.ChildNodes) {
                // Only the first child of select and condition is used; wrap several checks in
                // and/or to combine them.
                switch (subNode.Name) {
                    // таг отбора
                    case "select":
                        // разбираем первый sub проверку и назначаем как проверку для отбора элементов колекции для тестироания
                        if (subNode.SelectSingleNode("*") != null)
                            prerequisite.SelectPrerequisite = ParsePrerequisite(subNode.SelectSingleNode("*"));
                        // With no select block, SelectPrerequisite stays null and every element is
                        // tested.
                        break;
                    // таг проверки элементов колекции
                    case "condition":
                        // разбираем первый sub проверку и назначаем как проверку для элементов колекции для тестироания
                        if (subNode.SelectSingleNode("*") != null)
                            prerequisite.ItemPrerequisite = ParsePrerequisite(subNode.SelectSingleNode("*"));
                        // With no condition block, ItemPrerequisite stays the default
                        // BasePrerequisite, which passes any non-null element.
                        break;
                }
            }
            // возвращаем результат
            return prerequisite;
        }

        /// <summary>
        /// Parse prerequisite container node
        /// </summary>
        /// <param name="node">container node</param>
        /// <returns>parse result</returns>
        private PrerequisiteContainer ParsePrerequisiteContainer(XmlNode node) {
            // создаем объект контейнера проверок
            var prerequisite = new PrerequisiteContainer();
            // в зависимости от имени ноды ставим тип логической операции в контейнере, для унификации позже
            switch (node.Name) {
                // Any other tag name leaves Logic at its default enum value; the tag names here
                // must match the ones routed in ParsePrerequisite.
                case "and":
                    prerequisite.Logic = LogicTypes.AND;
                    break;
                case "or":
                    prerequisite.Logic = LogicTypes.OR;
                    break;
                case "xor":
                    prerequisite.Logic = LogicTypes.XOR;
                    break;
            }
            // Проверяем каждый sub node
            foreach (XmlNode subNode in node.ChildNodes) {
                // добавляем в список проверок sub нод
                var item = ParsePrerequisite(subNode);
                if (item != null)
                    prerequisite.Items.Add(item);
            }
            // возвращаем результат
            return prerequisite;
        }

        /// <summary>
        /// Return property selector node
        /// </summary>
        /// <param name="node">parse node</param>
        /// <returns>selector object</returns>
        private PropertySelector ParsePropertySelector(XmlNode node) {
            // создаем объект проверки
            var prerequisite = new PropertySelector();
            // пытаемся получить строковое значение имени свойства
            var attr = node.Attributes["property"];
            // The property name is required at confirm time; without it the selector always
            // confirms false.
            if (attr != null)
                prerequisite.PropertyName = attr.Value;
            // пытаемся получить первую ноду
            var internalNode = node.SelectSingleNode("*");
            // Only the first element child is taken as the nested check; further children are ignored.
            if (internalNode != null)
                prerequisite.Prerequisite = ParsePrerequisite(internalNode);
            // возвращаем результат
            return prerequisite;
        }
        
        /// <summary>
        /// Parse fixed prerequisite node
        /// </summary>
        /// <param name="node">prerequisite node</param>
        /// <returns>parse result</returns>
        private FixedPrerequisite ParseFixedPrerequisite(XmlNode node) {
            // создаем объект проверки свойства
            var prerequisite = new FixedPrerequisite();
            // разбираем результирующее значения как boolean из имени таг
            prerequisite.Result = bool.Parse(node.Name);
            // возвращаем результат
            return prerequisite;
        }

        /// <summary>
        /// Parse profile prerequisite node
        /// </summary>
        /// <param name="node">prerequisite node</param>
        /// <returns>parse result</returns>
        private ProfilePrerequisite ParseProfilePrepequisite(XmlNode node) {
            // создаем объект проверки свойства
            var prerequisite = new ProfilePrerequisite();
            // The progress tag is a shorthand: the compared value comes from the "progress"
            // attribute and the property is fixed to ProgressLevel.
            XmlAttribute attr = null;
            // если это - сравнение с уровнем - у имени свойства особый таг
            if (node.Name == "progress") {
                // The name must match the case label in ProfilePrerequisite.Confirm, otherwise the
                // check always confirms false.
                prerequisite.ProfileProperty = "ProgressLevel";
                attr = node.Attributes["progress"];
                if (attr != null)
                    prerequisite.Value = attr.Value;
            // в остальных случаях - как есть
            } else {
                // пытаемся разобрать аттрибут имени свойства
                attr = node.Attributes["property"];
                if (attr != null)
                    prerequisite.ProfileProperty = attr.Value;
                // пытаемся разобрать проверяемое значения
                attr = node.Attributes["value"];
                if (attr != null)
                    prerequisite.Value = attr.Value;
            }
            // пытаемся разобрать аттрибут типа:
            attr = node.Attributes["type"];
            if (attr != null)
                try {
                    // пытаемся разобрать его в нужное свойство
                    prerequisite.CompareType = (CompareTypes)Enum.Parse(typeof(CompareTypes), attr.Value);
                } catch {
                    // ставим значение по-умолчанию
                    prerequisite.CompareType = CompareTypes.Equals;
                }
            // возвращаем результат
            return prerequisite;
        }

        /// <summary>
        /// Parse card prerequisite
        /// </summary>
        /// <param name="node">prerequisite node</param>
        /// <returns>parse result</returns>
        private CardPrerequisite ParseCardPrerequisite(XmlNode node) {
            // создаем объект проверки свойства
            var prerequisite = new CardPrerequisite();
            // пытаемся разобрать аттрибут ключа
            var attr = node.Attributes["key"];
            // A missing or unparsable key both become Cards.None, so reading the card tag never
            // fails on the key.
            if (attr != null)
                try {
                    prerequisite.Key = (Cards)Enum.Parse(typeof(Cards), attr.Value);
                } catch {
                    prerequisite.Key = Cards.None;
                }
            else
                prerequisite.Key = Cards.None;
            // пытаемся разобрать аттрибут деки
            attr = node.Attributes["indeck"];
            // bool.Parse accepts only "True"/"False" in any case, which is what bool.ToString
            // writes back in WritePrerequisite.
            if (attr != null)
                prerequisite.InDeck = bool.Parse(attr.Value);
            // возвращаем результат
            return prerequisite;
        }

        /// <summary>
        /// Parse tutorial prerequisite
        /// </summary>
        /// <param name="node">prerequisite node</param>
        /// <returns>parse result</returns>
        private TutorialPrereguisite ParseTutorialPrerequisite(XmlNode node) {
            // создаем объект проверки
            var prerequisite = new TutorialPrereguisite();
            // пытаемся разобрать аттрибут ключа обучения
            var attr = node.Attributes["key"];
            // A missing key leaves TutorialKey null, and it is passed to IsComletedTutorial as is.
            if (attr != null)
                prerequisite.TutorialKey = attr.Value;
            // пытаемся разобрать аттрибут завершенности
            attr = node.Attributes["completed"];
            if (attr != null)
                prerequisite.Completed = bool.Parse(attr.Value);
            // возвращаем результат
            return prerequisite;
        }

        /// <summary>
        /// Parse offer prerequisite
        /// </summary>
        /// <param name="node">prerequisite node</param>
        /// <returns>parse result</returns>
        private OfferPrerequisite ParseOfferPrerequisite(XmlNode node) {
            // создаем объект проверки
            var prerequisite = new OfferPrerequisite();
            // пытаемся разобрать аттрибут ключа предложения
            var attr = node.Attributes["key"];
            // The key must be a Cards enum name; when the attribute is absent the constructor
            // default Cards.None stays.
            if (attr != null)
                prerequisite.OfferCardKey = (Cards)Enum.Parse(typeof (Cards), attr.Value);
            // пытаемся разобрать аттрибут off
            attr = node.Attributes["off"];
            if (attr != null)
                prerequisite.Off = bool.Parse(attr.Value);
            // возвращаем результат
            return prerequisite;
        }

        /// <summary>
        /// Parse event prerequisite
        /// </summary>
        /// <param name="node">prerequisite node</param>
        /// <returns>parse result</returns>
        private EventPrerequisite ParseEventPrerequisite(XmlNode node) {
            // создаем объект проверки
            var prerequisite = new EventPrerequisite();
            // пытаемся разобрать имя интересующего ивента
            var attr = node.Attributes["name"];
            // The name is passed as is to the server event lookup at confirm time.
            if (attr != null)
                prerequisite.Name = attr.Value;
            // возвращаемс рузультат
            return prerequisite;
        }

        /// <summary>
        /// Parse buff prerequisite
        /// </summary>
        /// <param name="node">prerequisite node</param>
        /// <returns>parse result</returns>
        private BuffPrerequisite ParseBuffPrerequisite(XmlNode node) {
            // создаем объект проверки
            var prerequisite = new BuffPrerequisite();
            // пытаемся разобрать имя интересующего бафа
            var attr = node.Attributes["name"];
            // At confirm time the login type is appended to this name, so the XML holds only the
            // base buff name.
            if (attr != null)
                prerequisite.Name = attr.Value;
            // возвращаемс рузультат
            return prerequisite;
        }

        /// <summary>
        /// create prerequisite object from xml node
        /// </summary>
        /// <param name="node">xml node</param>
        /// <returns>result object</returns>
        private BasePrerequisite ParsePrerequisite(XmlNode node) {
            // Tag names map to check types; WritePrerequisite must emit the same names for a
            // written rule to read back as the same type.
            switch (node.Name) {
                // проверка на свойство объекта
                case "if":
                    return ParsePropertyPrerequisite(node);
                // проверки на колекцию
                case "if_all":
                case "if_any":
                    return ParseCollectionPrerequisite(node);
                // контейнеры
                case "and":
                case "or":
                case "xor":
                    return ParsePrerequisiteContainer(node);
                // получениет дпочернего объекта из свойства и работа с ним
                case "get":
                    return ParsePropertySelector(node);
                // фиксированная проверка - true or false
                case "true":
                case "false":
                    return ParseFixedPrerequisite(node);
                // проверки профиля
                case "profile":
                case "progress":
                    return ParseProfilePrepequisite(node);
                // проверки карт
                case "card":
                    return ParseCardPrerequisite(node);
                // проверки обучения
                case "tutorial":
                    return ParseTutorialPrerequisite(node);
                // проверки офферов
                case "offer":
                    return ParseOfferPrerequisite(node);
                // проверки ивента
                case "event":
                    return ParseEventPrerequisite(node);
                // проверка бафа
                case "buff":
                    return ParseBuffPrerequisite(node);
            }
            // Unknown tags yield null; containers leave such nulls out of Items.
            return null;
        }

        /// <summary>
        /// Write this object in human readeble xml form
        /// </summary>
        /// <param name="writer">xml writer</param>
        public void WriteXml(XmlWriter writer) {
            // сохранение описания
            if (Description != null)
                writer.WriteElementString("description", Description);
            // сохранение проверок
            if (Prerequisite != null)
                WritePrerequisite(writer, Prerequisite);
        }

        /// <summary>
        /// Write prerequisite node
        /// </summary>
        /// <param name="writer">xml writer</param>
        /// <param name="pr">prerequisite object</param>
        private void WritePrerequisite(XmlWriter writer, BasePrerequisite pr) {
            // если у приведением в нужный тип не возникло проблем 
            if (pr is PropertyPrerequisite) {
                // получаем объект приведения
                var prerequisite = pr as PropertyPrerequisite;
                // пишем таг
                writer.WriteStartElement("if");
                // пишем свойство
                if (!string.IsNullOrEmpty(prerequisite.PropertyName))
                    writer.WriteAttributeString("property", prerequisite.PropertyName);
                // пишем тип
                writer.WriteAttributeString("type", prerequisite.CompareType.ToString());
                // пишем результат
                writer.WriteAttributeString("value", prerequisite.Value == null ? "{null}" : prerequisite.Value);
                // пишем завершающий таг
                writer.WriteEndElement();
            } else if (pr is PropertySelector) {
                // The selector's nested check is written inside the get element, matching the
                // first-child rule in ParsePropertySelector.
                var prerequisite = pr as PropertySelector;
                // пишем таг
                writer.WriteStartElement("get");
                // пишем свойство
                if (!string.IsNullOrEmpty(prerequisite.PropertyName))
                    writer.WriteAttributeString("property", prerequisite.PropertyName);
                // пишем sub проверку
                if (prerequisite.Prerequisite != null)
                    WritePrerequisite(writer, prerequisite.Prerequisite);
                // закрываем завершморщий таг
                writer.WriteEndElement();
            } else if (pr is CollectionPrerequisite) {
                // SelectType picks the tag, and the reader maps only "if_any" to Any, so every
                // other value is written and read back as if_all.
                var prerequisite = pr as CollectionPrerequisite;
                // пишем таг
                if (prerequisite.SelectType == SelectTypes.All)
                    writer.WriteStartElement("if_all");
                else
                    writer.WriteStartElement("if_any");
                // пишем свойство колекции
                if (!string.IsNullOrEmpty(prerequisite.CollectionName))
                    writer.WriteAttributeString("collection", prerequisite.CollectionName);
                // пишем проверку для выбора
                if (prerequisite.SelectPrerequisite != null) {
                    // The select and condition wrappers are needed because the reader finds the
                    // two checks by these child names.
                    writer.WriteStartElement("select");
                    WritePrerequisite(writer, prerequisite.SelectPrerequisite);
                    writer.WriteEndElement();
                }
                // пишем проверку для элементов
                if (prerequisite.ItemPrerequisite != null) {
                    writer.WriteStartElement("condition");
                    WritePrerequisite(writer, prerequisite.ItemPrerequisite);
                    writer.WriteEndElement();
                }
                // закрываем завершморщий таг
                writer.WriteEndElement();
            } else if (pr is PrerequisiteContainer) {
                // The tag is written only for AND, OR or XOR; the reader maps just these three
                // names.
                var prerequisite = pr as PrerequisiteContainer;
                // пишем таг логического условия
                switch (prerequisite.Logic) {
                    case LogicTypes.AND:
                        writer.WriteStartElement("and");
                        break;
                    case LogicTypes.OR:
                        writer.WriteStartElement("or");
                        break;
                    case LogicTypes.XOR:
                        writer.WriteStartElement("xor");
                        break;
                }
                // если список sub-проверок верен
                if (prerequisite.Items != null && prerequisite.Items.Count > 0)
                    // сохраняем каждй sub item
                    foreach (var item in prerequisite.Items)
                        WritePrerequisite(writer, item);
                // закрываем завершморщий таг
                writer.WriteEndElement();
            } else if (pr is FixedPrerequisite) {
                // The tag name itself carries the result, and the reader parses it back with
                // bool.Parse.
                var prerequisite = pr as FixedPrerequisite;
                // пишем нужный состояния
                writer.WriteStartElement(prerequisite.Result ? "true" : "false");
                // закрываем завершморщий таг
                writer.WriteEndElement();
            } else if (pr is EventPrerequisite) {
                var prerequisite = pr as EventPrerequisite;
                // пишем таг события
                writer.WriteStartElement("event");
                // пишем имя события
                writer.WriteAttributeString("name", prerequisite.Name);
                // закрываем завершморщий таг
                writer.WriteEndElement();
            } else if (pr is BuffPrerequisite) {
                var prerequisite = pr as BuffPrerequisite;
                // пишем таг баффа
                writer.WriteStartElement("buff");
                // пишем имя баффа
                writer.WriteAttributeString("name", prerequisite.Name);
                // закрываем завершморщий таг
                writer.WriteEndElement();
            } else if (pr is CardPrerequisite) {
                // InDeck is written by bool.ToString as "True"/"False", which bool.Parse reads
                // back.
                var prerequisite = pr as CardPrerequisite;
                // пишем таг карты
                writer.WriteStartElement("card");
                // пишем ключ карты
                writer.WriteAttributeString("key", prerequisite.Key.ToString());
                // пишем attribute deck
                writer.WriteAttributeString("indeck", prerequisite.InDeck.ToString());
                // закрываем завершморщий таг
                writer.WriteEndElement();
            } else if (pr is OfferPrerequisite) {
                var prerequisite = pr as OfferPrerequisite;
                // пишем таг оффера
                writer.WriteStartElement("offer");
                // пишем ключ карты
                writer.WriteAttributeString("key", prerequisite.OfferCardKey.ToString());
                // пишем attribute off
                writer.WriteAttributeString("off", prerequisite.Off.ToString());
                // закрываем завершморщий таг
                writer.WriteEndElement();
            } else if (pr is ProfilePrerequisite) {
                // Progress checks are written as profile with property ProgressLevel, which the
                // reader accepts through its else branch, so the rule still reads back.
                var prerequisite = pr as ProfilePrerequisite;
                // пишем таг профиля
                writer.WriteStartElement("profile");
                // пишем attribute поля
                writer.WriteAttributeString("property", prerequisite.ProfileProperty);
                // пишем attribute значения
                writer.WriteAttributeString("value", prerequisite.Value);
                // пишем attribute типа:
                writer.WriteAttributeString("type", prerequisite.CompareType.ToString());
                // закрываем завершморщий таг
                writer.WriteEndElement();
            } else if (pr is TutorialPrereguisite) {
                var prerequisite = pr as TutorialPrereguisite;
                // пишем таг обучения
                writer.WriteStartElement("tutorial");
                // пишем attribute key
                writer.WriteAttributeString("key", prerequisite.TutorialKey);
                // пишем результирующее состояния
                writer.WriteAttributeString("completed", prerequisite.Completed.ToString());
                // закрываем завершморщий таг
                writer.WriteEndElement();
            }
        }
    }
    #endregion

    #region PropertyPrerequisite

    /// <summary>
    /// Проверка на свойство объекта
    /// </summary>
    [Serializable]
    public class PropertyPrerequisite : BasePrerequisite {
        /// <summary>
        /// Constructor
        /// </summary>
        public PropertyPrerequisite() {
            // Equals is the default when the type attribute is missing.
            CompareType = CompareTypes.Equals;
        }

        /// <summary>
        /// Тип операции сравнения
        /// </summary>
        public CompareTypes CompareType { get; set; }

        /// <summary>
        /// Значения для сравнения
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Имя свойства, если свойство пустое - берем сам объект для тестирования, это нужно при колекциях
        /// или как результат перехода в дочерний объект
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// Override base class method
        /// </summary>
        /// <param name="args">параметризущий объект</param>
        /// <returns>результат теста</returns>
        public override bool Confirm(object args) {
            // получаем тип объекта
            Type propertyType = null;
            // получаем значение объекта
            object objectValue = null;
            if (args == null)
                return false;
            // если имя свойства не задано - берем сам объект
            if (string.IsNullOrEmpty(PropertyName)) {
                // An empty PropertyName compares the argument itself, which is how items of
                // collections or selected members are tested.
                propertyType = args.GetType();
                objectValue = args;
            } else {
                // запрашиваем объект через рефкештинг
                var memberInfo = ReflectionCache.GetMemberInfo(args.GetType(), PropertyName);
                // если объект оказался существующий
                if (memberInfo != null) {
                    // ид поля
                    if (memberInfo.MemberType == MemberTypes.Field) {
                        // Fields and properties are both read, so the XML need not know which one
                        // a member is.
                        objectValue = ((FieldInfo)memberInfo).GetValue(args);
                        propertyType = ((FieldInfo)memberInfo).FieldType;
                    } else { // если остальное - то property
                        objectValue = ((PropertyInfo)memberInfo).GetValue(args, null);
                        propertyType = ((PropertyInfo)memberInfo).PropertyType;
                    }
                }
            }
            // An unknown member leaves propertyType null and the check confirms false.
            if (propertyType != null) {
                // Any parse or cast failure below is logged and turns into false, so a bad rule
                // value never throws out of Confirm.
                try {
                    // выбираем нужный метод тестирования на основе типа свойства
                    switch (propertyType.Name) {
                        // целочисленные
                        case "Byte":
                        case "Int16":
                        case "Int32":
                        case "Int64":
                        case "SByte":
                        case "UInt16":
                        case "UInt32":
                        case "UInt64":
                        case "Decimal":
                        case "Single":
                        case "Double":
                            // разбираем проверяемое значение из строки
                            var controlValue = Single.Parse(Value, CultureInfo.InvariantCulture);
                            // преобразуем реальное значение в Single
                            var realValue = Convert.ToSingle(objectValue);
                            // телперь смотрим тип проверки
                            switch (CompareType) {
                                case CompareTypes.Equals:
                                    return realValue == controlValue;
                                case CompareTypes.NotEquals:
                                    return realValue != controlValue;
                                case CompareTypes.LessThen:
                                    return realValue < controlValue;
                                case CompareTypes.MoreThen:
                                    return realValue > controlValue;
                                case CompareTypes.LessThenOrEquals:
                                    return realValue <= controlValue;
                                case CompareTypes.MoreThenOrEquals:
                                    return realValue >= controlValue;
                                default:
                                    return false;
                            }
                        // строки:
                        case "BuildString":
                        case "String":
                            // приводим реальное значение к строке
                            string realStringValue;
                            // A null string member is compared as the text "{null}", the same
                            // marker WritePrerequisite writes for a null Value, so value="{null}"
                            // matches null.
                            if (objectValue == null)
                                realStringValue = "{null}";
                            else
                                realStringValue = objectValue.ToString();
                            // смотрим тип проверки
                            switch (CompareType) {
                                case CompareTypes.Equals:
                                    // string.Compare here is culture-sensitive and case-sensitive,
                                    // so ordering comparisons follow the current culture.
                                    return string.Compare(realStringValue, Value) == 0;
                                case CompareTypes.NotEquals:
                                    return string.Compare(realStringValue, Value) != 0;
                                case CompareTypes.LessThen:
                                    return string.Compare(realStringValue, Value) < 0;
                                case CompareTypes.MoreThen:
                                    return string.Compare(realStringValue, Value) > 0;
                                case CompareTypes.LessThenOrEquals:
                                    return string.Compare(realStringValue, Value) <= 0;
                                case CompareTypes.MoreThenOrEquals:
                                    return string.Compare(realStringValue, Value) >= 0;
                                case CompareTypes.Contains:
                                    // A null member never contains anything, even though it is
                                    // compared as "{null}" above.
                                    if (objectValue == null)
                                        return false;
                                    return realStringValue.Contains(Value);
                                case CompareTypes.In:
                                    // In is a substring test against Value: a member "Air" is In
                                    // "Air_tower,Cone" because the text contains it.
                                    return Value.Contains(realStringValue);
                                default:
                                    return false;
                            }
                        case "Boolean":
                            // разбираем булевы значения
                            var realBoolean = bool.Parse(objectValue.ToString());
                            var controlBoolean = bool.Parse(Value);
                            switch (CompareType) {
                                case CompareTypes.Equals:
                                    return realBoolean == controlBoolean;
                                case CompareTypes.NotEquals:
                                    return realBoolean != controlBoolean;
                                case CompareTypes.MoreThen:
                                    return realBoolean && !controlBoolean;
                                case CompareTypes.LessThen:
                                    return !realBoolean && controlBoolean;
                                case CompareTypes.LessThenOrEquals:
                                    return !realBoolean; 
                                case CompareTypes.MoreThenOrEquals:
                                    return realBoolean;
                                default:
                                    return false;
                            }
                    }
                    // если проверка по базовым типам не прошла - может это енум? 
                    if (propertyType.IsEnum) {
                        // разбираем проверяемое значения как енам
                        int controlInt = ((int) Enum.Parse(propertyType, Value));
                        // преобразуем реальное значение в то, что мы проверяем
                        int realInt = (int) objectValue;
                        // смотрим тип проверки
                        switch (CompareType) {
                            case CompareTypes.Equals:
                                return realInt == controlInt;
                            case CompareTypes.NotEquals:
                                return realInt != controlInt;
                            case CompareTypes.LessThen:
                                return realInt < controlInt;
                            case CompareTypes.MoreThen:
                                return realInt > controlInt;
                            case CompareTypes.LessThenOrEquals:
                                return realInt <= controlInt;
                            case CompareTypes.MoreThenOrEquals:
                                return realInt >= controlInt;
                            default:
                                return false;
                        }
                    }
                }
                catch (Exception exc) {
                    Logger.LogWarning("Confirm error (return false): " + exc);
                }
            }
            return false;
        }
    }
    #endregion

    #region PropertySelector

    /// <summary>
    /// Класс, преобразующий проверяемы объект в его свойство. используется во вложенных проверках.
    /// </summary>
    public class PropertySelector : BasePrerequisite {
        /// <summary>
        /// имя свойства объекта
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// вложенная проверка (если она есть и свойство не пустое) - то используется свойство, иначе используется сам
        /// проверяемый объект.
        /// </summary>
        public BasePrerequisite Prerequisite { get; set; }

        /// <summary>
        /// переопределённый метод из базового класса
        /// </summary>
        /// <param name="args">объект для поиска свойства</param>
        /// <returns>флаг результата зависит от наличия вложенной проверки, которая получившееся свойство прошла. если
        /// вложенной проверки нет, то просто проверяется, что свойство существует.</returns>
        public override bool Confirm(object args) {
            // название свойства не задано - возвращаем false
            if (string.IsNullOrEmpty(PropertyName) || args == null)
                return false;
            // ищем в args свойство по имени
            var memberInfo = ReflectionCache.GetMemberInfo(args.GetType(), PropertyName);
            if (memberInfo != null) {
                object objectValue;
                // вдруг это поле
                if (memberInfo.MemberType == MemberTypes.Field) {
                    objectValue = ((FieldInfo)memberInfo).GetValue(args);
                } else { // или свойство
                    objectValue = ((PropertyInfo)memberInfo).GetValue(args, null);
                }
                // если Prerequisite то возвращаем результат его работы
                if (Prerequisite != null)
                    return Prerequisite.Confirm(objectValue);
                // иначе свойство существует - проверка пройдена
                return true;
            }
            // если не нашли свойство
            return false;
        }
    }
    #endregion

    #region ProfilePrerequisite
    /// <summary>
    /// Проверка на профиль игрока
    /// </summary>
    public class ProfilePrerequisite : BasePrerequisite {
        /// <summary>
        /// Constructor
        /// </summary>
        public ProfilePrerequisite() {
            CompareType = CompareTypes.Equals;
        }

        /// <summary>
        /// Имя проверяемого свойства Профиля
        /// </summary>
        public string ProfileProperty { get; set; }

        /// <summary>
        /// Тип операции сравнения
        /// </summary>
        public CompareTypes CompareType { get; set; }

        /// <summary>
        /// Значения для сравнения
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Override base class method
        /// </summary>
        /// <param name="args">параметризущий объект</param>
        /// <returns>результат теста</returns>
        public override bool Confirm(object args) {
            // аргументо нет - проверку не проходим, или объект не тот - тоже
            var profile = args as Profile;
            if (profile == null)
                return false;
            // переменная результата сравнения
            int compareResult = 0;
            // смотрим на проверяемое свойство
            switch (ProfileProperty) {
                case "Level":
                    // int.Parse throws on a missing or non-numeric Value; this method has no catch
                    // around it.
                    compareResult = profile.Level.CompareTo(int.Parse(Value));
                    break;
                case "ProgressLevel":
                    // The ordering of progress levels is decided by Profile.CompareLevels; the
                    // result is used like a CompareTo sign.
                    compareResult = profile.CompareLevels(profile.ProgressLevel, Value);
                    break;
                default:
                    return false;
            }
            // смотрим тип сравнения
            switch (CompareType) {
                // проверяем свойство на меньше
                case CompareTypes.LessThen:
                    return compareResult < 0;
                // проверяем свойство на меньше или равно
                case CompareTypes.LessThenOrEquals:
                    return compareResult <= 0;
                // проверяем свойство на больше
                case CompareTypes.MoreThen:
                    return compareResult > 0;
                // проверяем свойство на больше или равно
                case CompareTypes.MoreThenOrEquals:
                    return compareResult >= 0;
                // проверяем на равенство
                case CompareTypes.Equals:
                    return compareResult == 0;
                // проверяем на неравенство
                case CompareTypes.NotEquals:
                    return compareResult != 0;
                // по умолчанию - возвращаем false
                default:
                    return false;
            }
        }
    }
    #endregion

    #region CollectionPrerequisite

    /// <summary>
    /// Класс, разбирающий работу с колекцией
    /// </summary>
    public class CollectionPrerequisite : BasePrerequisite {
        /// <summary>
        /// Выбор колекции - не обязательный этап
        /// </summary>
        public BasePrerequisite SelectPrerequisite;

        /// <summary>
        /// Проверка элемента колекции
        /// </summary>
        public BasePrerequisite ItemPrerequisite = new BasePrerequisite();

        /// <summary>
        /// Select type
        /// </summary>
        public SelectTypes SelectType { get; set; }

        /// <summary>
        /// Имя проверяемой колекции, если колекции нет - то возможно время сам объект, но он должен быть в этом случае колекцией
        /// </summary>
        public string CollectionName { get; set; }

        /// <summary>
        /// Embedded method
        /// </summary>
        /// <param name="args">Owner</param>
        /// <returns>test result</returns>
        public override bool Confirm(object args) {
            // если аргументов нет - откидываем сразу
            if (args == null) return false;
            // Only non-generic IEnumerable is needed, so any collection type including
            // dictionaries is walked.
            IEnumerable collection = null;
            // здесь логика - если имя колекции задано, то угадывается свойство - иначе проверяется сам объект,
            // причем он должен подходить на колекцию
            if (string.IsNullOrEmpty(CollectionName)) {
                collection = args as IEnumerable;
            } else {
                // получаем свойство через рефкештинг
                var memberInfo = ReflectionCache.GetMemberInfo(args.GetType(), CollectionName);
                if (memberInfo != null) {
                    object objectValue;
                    if (memberInfo.MemberType == MemberTypes.Field) {
                        objectValue = ((FieldInfo)memberInfo).GetValue(args);
                    } else {
                        objectValue = ((PropertyInfo)memberInfo).GetValue(args, null);
                    }
                    collection = objectValue as IEnumerable;
                }
            }
            // проверяем колекцию
            if (collection != null) {
                // Elements rejected by the select check are skipped: for All they cannot fail the
                // test, for Any they cannot pass it.
                switch (SelectType) {
                    case SelectTypes.All:
                        // если наша колекция волидна - то мы проверяем условия всех элементов
                        foreach (var item in collection)
                            // если select задан и если item проходит проверку - или если select нет вообще
                            // и у нас провалилась проверка по условию item - мы возвращаем false
                            if ((SelectPrerequisite == null || SelectPrerequisite.Confirm(item)) && !ItemPrerequisite.Confirm(item))
                                return false;
                        // An empty collection, or one where every element is filtered out, passes
                        // All but fails Any.
                        return true;
                    case SelectTypes.Any:
                        foreach (var item in collection)
                            if ((SelectPrerequisite == null || SelectPrerequisite.Confirm(item)) && ItemPrerequisite.Confirm(item))
                                return true;
                        return false;
                }
            }
            // A missing member, a null value or a non-collection value confirms false for both All
            // and Any.
            return false;
        }
    }
    #endregion

    #region FixedPrerequisite
    /// <summary>
    /// Фиксированный тест, заданный в XML конструкции - например для всегда true или false случае
    /// </summary>
    public class FixedPrerequisite : BasePrerequisite {
        /// <summary>
        /// Result
        /// </summary>
        public bool Result { get; set; }

        /// <summary>
        /// Override base method
        /// </summary>
        /// <param name="args">Not used</param>
        /// <returns>Fixed result</returns>
        public override bool Confirm(object args) {
            // The argument is ignored, so this returns Result even for null.
            return Result;
        }
    }
    #endregion

    #region TutorialPrereguisite
    /// <summary>
    /// Класс, проверяющий результат прохождения обучения
    /// </summary>
    public class TutorialPrereguisite : BasePrerequisite {
        /// <summary>
        /// Ключ обучения (ключ результата)
        /// </summary>
        public string TutorialKey { get; set; }

        /// <summary>
        /// Обучение завершено
        /// </summary>
        public bool Completed { get; set; }

        /// <summary>
        /// Базовый метод из базового класса
        /// </summary>
        /// <param name="args">аргументы</param>
        /// <returns>результат теста</returns>
        public override bool Confirm(object args) {
            // если профиля нет - выходим
            var profile = args as Profile;
            if (profile == null)
                return false;
            // проверяем
            return (profile.IsComletedTutorial(TutorialKey) == Completed);
        }
    }
    #endregion

    #region CardPrerequisite
    /// <summary>
    /// Класс, определяющий проверку на факт наличия карточки в колоде или в коллекции
    /// </summary>
    public class CardPrerequisite : BasePrerequisite {
        /// <summary>
        /// Ключ карты для проверки
        /// </summary>
        public Cards Key { get; set; }

        /// <summary>
        /// Флаг в какой проверять
        /// </summary>
        public bool InDeck { get; set; }

        /// <summary>
        /// Override base class method
        /// </summary>
        /// <param name="args">параметризущий объект</param>
        /// <returns>результат теста</returns>
        public override bool Confirm(object args) {
            var profile = args as Profile;
            if (profile == null)
                return false;
            // возвращаем результат checker'a
            if (InDeck)
                return profile.InDeck(Key, true);
            // When InDeck is false the check looks at the whole collection of the profile, not
            // only the deck.
            return profile.CurrentCollection.Values.Any(c => c.Key == Key);
        }
    }
    #endregion

    #region OfferPrerequisite
    /// <summary>
    /// Класс для проверки на Offer
    /// </summary>
    public class OfferPrerequisite : BasePrerequisite {
        /// <summary>
        /// Прикрепление оффера к карте
        /// </summary>
        public Cards OfferCardKey { get; set; }

        /// <summary>
        /// Флаг нахождения оффера по данной карте в состоянии выключен
        /// </summary>
        public bool Off { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public OfferPrerequisite() {
            // Cards.None is the key used when the XML gives none.
            OfferCardKey = Cards.None;
            Off = false;
        }

        /// <summary>
        /// Override base method
        /// </summary>
        /// <param name="args">Owner</param>
        /// <returns>проверка</returns>
        public override bool Confirm(object args) {
            // если аргументов нет - выходим
            var profile = args as Profile;
            if (profile == null)
                return false;
            // если не удалось получить список оферов - проверка пройдена
            var offers = profile.Offers;
            // Having no offer data counts as passing, not failing.
            if (offers == null)
                return true;
            OfferState offerState = null;
            // если состояние не нашлось - проверка пройдена, иначе сравниваем его Off с заданным
            return !offers.OfferStates.TryGetValue(OfferCardKey, out offerState) || offerState.Off == Off;
        }
    }
    #endregion

    #region EventPrerequisite
    /// <summary>
    /// Класс для проверки на active ивент
    /// </summary>
    public class EventPrerequisite : BasePrerequisite {
        /// <summary>
        /// Имя ивента, присвоенное в календаре
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Override
        /// </summary>
        /// <param name="args">Input params</param>
        /// <returns>prerequisite result</returns>
        public override bool Confirm(object args) {
            // The argument is ignored; the result depends only on the server event state, and is
            // false when there is no SyncManager instance.
            return SyncManager.Instance != null && SyncManager.Instance.IsServerEventActive(Name);
        }
    }
    #endregion

    #region BuffPrerequisite
    /// <summary>
    /// Класс для проверки на активность баффа относительно профиля игрока
    /// </summary>
    public class BuffPrerequisite : BasePrerequisite {
        /// <summary>
        /// Имя баффа
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Override
        /// </summary>
        /// <param name="args">Input params</param>
        /// <returns>prerequisite result</returns>
        public override bool Confirm(object args) {
            var profile = args as Profile;
            // The buff key is the name with the current login type appended, so the same rule
            // checks a different buff per login type.
            return profile != null && profile.IsActiveBuff(Name + ProfileManager.LoginType);
        }
    }
    #endregion
}
