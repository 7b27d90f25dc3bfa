// Stand-in for Visual Studio's editor and code model (EnvDTE), reduced to what the add-in calls: the
// active document's text with its live points, selection and clipboard, and a file code model that
// Roslyn reads off the current text.
using System;
using System.Collections.Generic;
using System.Linq;
using EnvDTE;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace VisualStudio
{
	/// <summary>The model behind the active Document, its Window and ProjectItem.</summary>
	public class Doc
	{
		public string Text;
		internal readonly List<Pt> Points = new List<Pt>();
		internal string Clipboard;
		private readonly Sel selection;

		public Doc(string name, string text, int caretLine)
		{
			Name = name;
			Text = text;
			selection = new Sel(this, caretLine);
		}

		public string Name { get; }
		public object Selection => Fwd.Of<TextSelection>(selection);
		public ProjectItem ProjectItem => Fwd.Of<ProjectItem>(this);

		/// <summary>Made anew from the current text each time it is asked for; none for a file that is not C#.</summary>
		public FileCodeModel FileCodeModel =>
			Name.EndsWith(".cs") ? Fwd.Of<FileCodeModel>(new El(this, CSharpSyntaxTree.ParseText(Text).GetRoot())) : null;

		/// <summary>Where the 1-based line starts; past the last line, the end of the text.</summary>
		internal int Start(int line)
		{
			int pos = 0;
			for (int l = 1; l < line && pos < Text.Length; l++)
			{
				int next = Text.IndexOf('\n', pos);
				pos = next < 0 ? Text.Length : next + 1;
			}
			return pos;
		}

		/// <summary>Where the line's text ends, before its line break.</summary>
		internal int End(int line)
		{
			int next = Text.IndexOf('\n', Start(line));
			return next < 0 ? Text.Length : next;
		}

		internal int At(int line, int offset) => Math.Min(Start(line) + offset - 1, End(line));

		/// <summary>Puts s in place of the text from start to end. Points after it move with their text, and
		/// so do points at its end when whole lines go in above them; the mover goes past what it put in.</summary>
		internal void Replace(int start, int end, string s, Pt mover)
		{
			Text = Text.Substring(0, start) + s + Text.Substring(end);
			foreach (Pt p in Points)
				if (p.Pos > end || p.Pos == end && (p == mover || s.EndsWith("\n")))
					p.Pos += s.Length - (end - start);
				else if (p.Pos > start)
					p.Pos = start;
		}
	}

	/// <summary>The model behind TextPoint, VirtualPoint and EditPoint: a place in the text.</summary>
	public class Pt
	{
		private readonly Doc doc;
		public int Pos;

		public Pt(Doc doc, int pos)
		{
			this.doc = doc;
			Pos = pos;
			doc.Points.Add(this);
		}

		public int Line => doc.Text.Substring(0, Pos).Split('\n').Length;
		public EditPoint CreateEditPoint() => Fwd.Of<EditPoint>(new Pt(doc, Pos));
		public void MoveToLineAndOffset(int line, int offset) => Pos = doc.At(line, offset);
		public string GetLines(int start, int exclusiveEnd) => doc.Text.Substring(doc.Start(start), doc.Start(exclusiveEnd) - doc.Start(start));
		public void Insert(string text) => doc.Replace(Pos, Pos, text, this);
		public void LineDown(int count)
		{
			int line = Line;
			Pos = doc.At(line + count, Pos - doc.Start(line) + 1);
		}
	}

	/// <summary>The model behind TextSelection: the text from top to bottom, the caret at the bottom.</summary>
	public class Sel
	{
		private readonly Doc doc;
		private readonly Pt top, bottom;

		public Sel(Doc doc, int caretLine)
		{
			this.doc = doc;
			top = new Pt(doc, doc.Start(caretLine));
			bottom = new Pt(doc, top.Pos);
		}

		public VirtualPoint ActivePoint => Fwd.Of<VirtualPoint>(bottom);
		public VirtualPoint TopPoint => Fwd.Of<VirtualPoint>(top);
		public string Text => doc.Text.Substring(top.Pos, bottom.Pos - top.Pos);

		/// <summary>Goes to the line's start; with select, selects its text without the line break.</summary>
		public void GotoLine(int line, bool select)
		{
			top.Pos = doc.Start(line);
			bottom.Pos = select ? doc.End(line) : top.Pos;
		}

		public void SelectLine()
		{
			int line = top.Line;
			top.Pos = doc.Start(line);
			bottom.Pos = doc.Start(line + 1);
		}

		/// <summary>Puts count tabs at the start of each line that the selection holds.</summary>
		public void Indent(int count)
		{
			int last = bottom.Line > top.Line && bottom.Pos == doc.Start(bottom.Line) ? bottom.Line - 1 : bottom.Line;
			for (int line = top.Line; line <= last; line++)
				doc.Replace(doc.Start(line), doc.Start(line), new string('\t', count), null);
		}

		public void Copy() => doc.Clipboard = Text;
		public void Paste() => doc.Replace(top.Pos, bottom.Pos, doc.Clipboard, bottom);
	}

	/// <summary>What a code element is handed out as, so that the add-in can cast it to a namespace or class.</summary>
	public interface CodeNode : CodeElement, CodeNamespace, CodeClass
	{
	}

	/// <summary>The model behind FileCodeModel and each CodeElement: a node of Roslyn's syntax tree.</summary>
	public class El
	{
		private readonly Doc doc;
		private readonly SyntaxNode node;

		public El(Doc doc, SyntaxNode node)
		{
			this.doc = doc;
			this.node = node;
		}

		public CodeElements CodeElements => Members;
		public CodeElements Members => Fwd.Of<CodeElements>(node.ChildNodes().OfType<MemberDeclarationSyntax>()
			.Select(n => Fwd.Of<CodeNode>(new El(doc, n))).ToList());
		public string Name => node is BaseNamespaceDeclarationSyntax ns ? ns.Name.ToString()
			: node.ChildTokens().FirstOrDefault(t => t.IsKind(SyntaxKind.IdentifierToken)).Text;
		public TextPoint StartPoint => Fwd.Of<TextPoint>(new Pt(doc, node.SpanStart));
		public TextPoint EndPoint => Fwd.Of<TextPoint>(new Pt(doc, node.Span.End));

		public vsCMElement Kind => node switch
		{
			BaseNamespaceDeclarationSyntax _ => vsCMElement.vsCMElementNamespace,
			ClassDeclarationSyntax _ => vsCMElement.vsCMElementClass,
			StructDeclarationSyntax _ => vsCMElement.vsCMElementStruct,
			InterfaceDeclarationSyntax _ => vsCMElement.vsCMElementInterface,
			EnumDeclarationSyntax _ => vsCMElement.vsCMElementEnum,
			DelegateDeclarationSyntax _ => vsCMElement.vsCMElementDelegate,
			BaseMethodDeclarationSyntax _ => vsCMElement.vsCMElementFunction,
			EventDeclarationSyntax _ or EventFieldDeclarationSyntax _ => vsCMElement.vsCMElementEvent,
			BasePropertyDeclarationSyntax _ => vsCMElement.vsCMElementProperty,
			FieldDeclarationSyntax _ => vsCMElement.vsCMElementVariable,
			_ => vsCMElement.vsCMElementOther,
		};
	}
}
