// Stand-in for the entity sideloader: registers a plug-in's entity templates with the game and loads their texts and sprites.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using BepInEx.Bootstrap;
using LBoL.ConfigData;
using LBoL.Core;
using LBoLEntitySideloader.Attributes;
using LBoLEntitySideloader.Entities;
using LBoLEntitySideloader.Resource;
using UnityEngine;
using YamlDotNet.Serialization;

namespace LBoLEntitySideloader
{
	public static class EntityManager
	{
		/// <summary>
		/// Registers every EntityLogic class of the calling plug-in with the game, under its template's
		/// id, with the template's config, texts and sprite.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void RegisterSelf()
		{
			foreach (var logicType in Assembly.GetCallingAssembly().GetTypes())
			{
				var logic = logicType.GetCustomAttribute<EntityLogic>();
				if (logic == null)
					continue;
				var template = (EntityDefinition)Activator.CreateInstance(logic.DefinitionType);
				var config = (EntityConfig)template.GetType().GetMethod("MakeConfig").Invoke(template, null);
				config.Id = template.GetId();
				Library.Register(logicType, config, template.LoadLocalization()?.Texts, template.LoadSprite());
			}
		}
	}

	public class TemplateSequenceTable
	{
		public TemplateSequenceTable(int startingIndex) { }
	}
}

namespace LBoLEntitySideloader.Attributes
{
	/// <summary>Marks the game entity class that a template defines.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class EntityLogic : Attribute
	{
		public EntityLogic(Type definitionType) => DefinitionType = definitionType;

		public Type DefinitionType { get; }
	}
}

namespace LBoLEntitySideloader.Entities
{
	public class IdContainer
	{
		readonly string id;

		IdContainer(string id) => this.id = id;

		public static implicit operator IdContainer(string id) => new(id);

		public static implicit operator string(IdContainer container) => container.id;
	}

	public abstract class EntityDefinition
	{
		public abstract IdContainer GetId();

		public abstract LocalizationOption LoadLocalization();

		public virtual Sprite LoadSprite() => null;
	}

	public abstract class JadeBoxTemplate : EntityDefinition
	{
		public abstract JadeBoxConfig MakeConfig();

		public JadeBoxConfig DefaultConfig() => new();
	}

	public abstract class StatusEffectTemplate : EntityDefinition
	{
		public abstract StatusEffectConfig MakeConfig();
	}
}

namespace LBoLEntitySideloader.Resource
{
	public interface IResourceSource
	{
		byte[] Load(string id);
	}

	public class EmbeddedSource : IResourceSource
	{
		readonly Assembly assembly;

		public EmbeddedSource(Assembly assembly) => this.assembly = assembly;

		public byte[] Load(string id)
		{
			using var stream = new MemoryStream();
			assembly.GetManifestResourceStream(id).CopyTo(stream);
			return stream.ToArray();
		}
	}

	/// <summary>Files in a folder below the folder of the plug-in with the given GUID.</summary>
	public class DirectorySource : IResourceSource
	{
		readonly string pluginGuid, subFolder;

		public DirectorySource(string pluginGuid, string subFolder)
		{
			this.pluginGuid = pluginGuid;
			this.subFolder = subFolder;
		}

		public byte[] Load(string id) =>
			File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(Chainloader.PluginInfos[pluginGuid].Location), subFolder, id));
	}

	public class LocalizationOption
	{
		public LocalizationOption(IDictionary<string, string> texts) => Texts = texts;

		public IDictionary<string, string> Texts { get; }
	}

	/// <summary>One &lt;name&gt;.yaml for many entities: each entity id maps to its texts (Name, Description).</summary>
	public class BatchLocalization
	{
		readonly IResourceSource source;
		readonly string name;
		Dictionary<string, Dictionary<string, string>> texts;

		public BatchLocalization(IResourceSource source, Type templateType, string name)
		{
			this.source = source;
			this.name = name;
		}

		public LocalizationOption AddEntity(EntityDefinition entity)
		{
			texts ??= new DeserializerBuilder().Build()
				.Deserialize<Dictionary<string, Dictionary<string, string>>>(Encoding.UTF8.GetString(source.Load(name + ".yaml")));
			return new LocalizationOption(texts[entity.GetId()]);
		}
	}
}

namespace LBoLEntitySideloader.Utils
{
	public static class ResourceLoader
	{
		/// <summary>
		/// Here it only checks that the bytes are not empty and names an empty sprite; the
		/// sideloader decodes the image into a texture for the sprite.
		/// </summary>
		public static Sprite LoadSprite(string id, IResourceSource source) =>
			source.Load(id).Length > 0 ? new Sprite { name = id } : null;
	}
}
