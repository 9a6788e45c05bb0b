/*
 * Collects a second-factor code, either a numeric one-time code or a recovery code. It exposes
 * both texts and a mode that a button toggles and that raises change notifications.
 */
#pragma warning disable CS8305 // Type is for evaluation purposes only and is subject to change or removal in future updates.
#pragma warning disable CS0618 // Type or member is obsolete

using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using DriveV4.Core;

namespace DriveV4.Views;

public sealed partial class TwoFactorInputView : UserControl, INotifyPropertyChanged
{
	private TwoFactorType _twoFactorType;

	public TwoFactorInputView()
	{
		InitializeComponent();

		// The Number input scope asks touch keyboards for a digit layout; it is only a hint, so
		// the filter below does the real restriction.
		var scope = new InputScope();
		scope.Names.Add(new()
		{
			NameValue = InputScopeNameValue.Number
		});
		TotpCodeTextBox.InputScope = scope;

		TotpCodeTextBox.BeforeTextChanging += (s, e) =>
		{
			// Cancels any edit whose result is not zero to six digits, so typing "12a" or pasting
			// a seventh digit is rejected while clearing the box still works.
			if (!System.Text.RegularExpressions.Regex.IsMatch(e.NewText, @"^\d{0,6}$"))
				e.Cancel = true;
		};
	}

	public string TotpCode
	{
		get => TotpCodeTextBox.Text;
		set => TotpCodeTextBox.Text = value;
	}

	public string RecoveryCode
	{
		get => RecoveryCodeTextBox.Text;
		set => RecoveryCodeTextBox.Text = value;
	}

	public TwoFactorType TwoFactorType
	{
		get => _twoFactorType;
		set => SetProperty(ref _twoFactorType, value);
	}

	private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
	{
		// Any value other than TotpCode switches to TotpCode.
		TwoFactorType = TwoFactorType == TwoFactorType.TotpCode ? TwoFactorType.RecoveryCode : TwoFactorType.TotpCode;
	}

	public event PropertyChangedEventHandler? PropertyChanged;

	private void SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
	{
		if (Equals(field, value)) return;

		field = value;
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
