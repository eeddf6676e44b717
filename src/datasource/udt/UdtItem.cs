/*
 * Subclasses assign the four protected fields, which the read-only properties return unchanged;
 * nothing here sets them, so each stays null until a subclass does.
 */
using System;

using java.lang;
using java.util;
using Microsoft.Win32;
using SystemType = System.Type;
using System.Drawing;


namespace ElraNo.net.obteren.arrow.datasource.udt
{
	public abstract class UdtItem
	{
		public virtual string Name
		{
			get
			{
				return this.name;
			}
		}

		public virtual string Description
		{
			get
			{
				return this.description;
			}
		}

		public virtual string UdtGuid
		{
			get
			{
				return this.udtGuid;
			}
		}

		/// <summary>
		/// Not virtual, unlike the other properties, so subclasses cannot override it.
		/// </summary>
		public Icon ItemIcon
		{
			get
			{
				return this.icon;
			}
		}

		/// <summary>
		/// Goes through the virtual Name, so an override changes this text too.
		/// </summary>
		public override string ToString()
		{
			return this.Name;
		}

		protected string name;

		protected string description;

		protected string udtGuid;

		protected Icon icon;
	}
}
