using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Text;

namespace Briraria.Platform.Converter.Converters.TaskToPdf
{
	#region Class TaskPassport

	/// <summary>
	/// Root object of the XML document passport, deserialized with XmlSerializer from a PASSPORT
	/// element; element names match the property names.
	/// </summary>
	[XmlRoot(ElementName = "PASSPORT")]
	[Serializable]
	public class TaskPassport
	{
		/// <summary>
		/// Serialized as child elements that carry the Name and Value attributes.
		/// </summary>
		public List<CustomProperty> CustomProperties { get; set; } = new List<CustomProperty>();

		public ExecutorInfo EXECUTOR { get; set; }

		/// <summary>
		/// informationExecutor - Информация об исполнителе карточки документа с разбивкой по именам
		/// </summary>
		public ExecutorInfo EXECUTOR_LN { get; set; }
		/// <summary>
		/// PostExecutor - Занимаемая должность инициатора документа.
		/// </summary>
		public string EXECUTORPOST { get; set; }

		/// <summary>
		/// ExecutorMail - Адрес электронной почты исполнителя карточки документа
		/// 
		/// </summary>
		public string EXECUTORMAIL { get; set; }

        /// <summary>
        /// Краткое содержание бланка документа
        /// </summary>
        public string ANNOTATION { get; set; }
        /// <summary>
        /// Строка вида "2-2301/1679 от 15.12.2015" или "1109683291 от 15.12.2015"
        /// </summary>
        public string REFNUMDATE { get; set; }

		/// <summary>
		/// Строка вида "1/2-2301/1679 от 15.12.2015" или "1/1109683291 от 15.12.2015"
		/// </summary>
		public string REFCRPNUMDATE { get; set; }

		/// <summary>
		/// Adressee - Адресат(ы) основное содержимое адресации, если пусто берётся из рассылки
		/// </summary>
		public string ACCOST { get; set; }

		/// <summary>
		/// Raw string taken from the passport without validation.
		/// </summary>
		public string SYSTEMID { get; set; }

		/// <summary>
		/// Список визирующих задачу на отправку карточки: для сохранения совместимости с текущей версией task
		/// </summary>
		public List<SignerInfo> SIGNERLIST { get; set; } = new List<SignerInfo>();
		
		/// <summary>
		/// Список подписантов карточки: Для сохранения совместимости с текущей версией task
		/// </summary>
		public List<SignerInfo> SIGNERDATELIST { get; set; } = new List<SignerInfo>();

		/// <summary>
		/// Список информации по адресам рассылки задачи
		/// </summary>
		public List<AddrInfo> ADDRLIST { get; set; } = new List<AddrInfo>();

		/// <summary>
		/// Список закладок объекта и их значений
		/// </summary>
		public List<OtherBookmark> OTHERBOOKMARKLIST { get; set; } = new List<OtherBookmark>();
	}

	#endregion


	#region Class CustomProperty

	/// <summary>
	/// Name/value pair read from XML attributes, not child elements.
	/// </summary>
	[Serializable]
	public class CustomProperty
	{
		[XmlAttribute("Name")]
		public string Name;

		[XmlAttribute("Value")]
		public string Value;
	}

	#endregion


	#region Class AddrInfo

	/// <summary>
	/// One addressee entry from ADDRLIST; every field is kept as raw text.
	/// </summary>
	[Serializable]
	public class AddrInfo
	{
		/// <summary>
		/// наименование организации получателя
		/// </summary>
		public string ADDRORG { get; set; }

		/// <summary>
		/// наименование подразделения организации получателя
		/// </summary>
		public string ADDRDEP { get; set; }

		/// <summary>
		/// печатная приставка
		/// </summary>
		public string ADDRSPOST { get; set; }

		/// <summary>
		/// фамилия, имя, отчество, должность получателя
		/// </summary>
		public string ADDRLPOST { get; set; }

		/// <summary>
		/// должность
		/// </summary>
		public string ADDRPOST { get; set; }

		/// <summary>
		/// Фамилия, имя, отчество получателя
		/// </summary>
		public string ADDRNAME { get; set; }

		/// <summary>
		/// адрес получателя
		/// </summary>
		public string ADDRADRESS { get; set; }

		/// <summary>
		/// 1-делопроизводство,2-подпись адресата,3-руководство,4-контроль 
		/// </summary>
		public string ADDRKIND { get; set; }
	}
	#endregion


	#region Class SignerInfo

	/// <summary>
	/// One signer entry; the same type is used for both SIGNERLIST and SIGNERDATELIST.
	/// </summary>
	[Serializable]
	public class SignerInfo
	{
		/// <summary>
		/// Срок подписания или визирования карточки
		/// </summary>
		public string SIGNERDUE { get; set; } 

		/// <summary>
		/// Должность сотрудника котрый поставил исполнение
		/// </summary>
		public string SIGNERPOST { get; set; }

		/// <summary>
		/// Фамилия,Имя Отчество сотрудника поставившего подпись
		/// </summary>
		public string SIGNERNAME { get; set; }

		/// <summary>
		/// Организация, из которой подписант: 
		/// Для сохранения совместимости с текущей версией task
		/// </summary>
		public string SIGNERORG { get; set; }

		/// <summary>
		/// Подразделение, к которому относится подписант:
		/// Для сохранения совместимости с текущей версией task
		/// </summary>
		public string SIGNERDEP { get; set; }

		/// <summary>
		/// Формируется как блок информации подписанта для печати 
		/// в указанные места. Отдельно везде менять задачу!
		/// </summary>
		public string HASHTAG_POST { get; set; }

		/// <summary>
		/// Путь к факсимильному образу подписи
		/// </summary>
		public string DOCX_FACSIMILE_IMAGE { get; set; }
	}
	#endregion


	#region Class ExecutorInfo

	[Serializable]
	public class ExecutorInfo
	{
		/// <summary>
		/// Приставка, Фамилия, Имя, Отчество исполнителя
		/// </summary>
		public string EXECUTORNAME { get; set; }

		/// <summary>
		/// Телефон исполнителя
		/// </summary>
		public string EXECUTORPHONE { get; set; }
	}
	#endregion


	#region Class OtherBookmark

	[Serializable]
	public class OtherBookmark
	{
		/// <summary>
		/// Название закладки 
		/// </summary>
		public string BOOKMARK_NAME { get; set; }

		/// <summary>
		/// Значене закладки
		/// </summary>
		public string BOOKMARK_TEXT { get; set; }
	}

	#endregion


	#region Class PassportHelper
	/// <summary>
	/// Класс вспомогательных методов для xml-файла
	/// </summary>
	public static class PassportHelper
	{
		/// <summary>
		/// Reads the file at this path as UTF-8; deserialization errors propagate to the caller.
		/// </summary>
		public static TaskPassport ReadXml(string xml)
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(TaskPassport));

			using (StreamReader reader = new StreamReader(xml, Encoding.UTF8))
			{
				return (TaskPassport)xmlSerializer.Deserialize(reader);
			}
		}

		/// <summary>
		/// Reads from the stream's current position and leaves the stream open.
		/// </summary>
		public static TaskPassport ReadXml(Stream xml)
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(TaskPassport));

			return (TaskPassport)xmlSerializer.Deserialize(xml);
		}
	}
	#endregion
}
