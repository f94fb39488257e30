/*
 * Runs short animations on one ContentControl: a 0.15-second opacity fade, and a three-stage
 * margin slide that slows toward its target. Each call builds and starts a new Storyboard and
 * raises the instance's GradualOver or MoveOver event when that storyboard completes. Callers
 * subscribe on the same instance, usually right after starting the animation. The events belong to
 * the instance, not the call, so calling Move twice on one instance raises MoveOver twice.
 */
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows;
using System;

namespace DoBox.Common
{
    public class Storyboards
    {
        /// <summary>
        /// The element that every animation of this instance targets.
        /// </summary>
        private ContentControl _ui = null;

        public Storyboards(ContentControl ui)
        {
            _ui = ui;
        }

        /// <summary>
        /// 渐变
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        public void Gradual(double from, double to)
        {
            //创建Storyboard
            Storyboard storyboard = new Storyboard();

            //实例化DoubleAnimation
            DoubleAnimation d_animation = new DoubleAnimation();

            //指定要动画化的对象
            Storyboard.SetTarget(d_animation, _ui);

            //指定控件的属性为Opacity
            Storyboard.SetTargetProperty(d_animation, new PropertyPath(ContentControl.OpacityProperty));

            //指定透明度起始
            d_animation.From = from;

            //指定透明度结束
            d_animation.To = to;

            //指定动画时长
            d_animation.Duration = new Duration(
                TimeSpan.FromSeconds(0.15)
                );

            //添加到Storyboard
            storyboard.Children.Add(d_animation);

            //开始Storyboard
            storyboard.Completed += new EventHandler((sender, e) => {if (GradualOver != null) GradualOver();});
            // With no subscriber the null check skips the raise, and the default HoldEnd fill
            // keeps the element at the To opacity afterwards.
            storyboard.Begin();
        }

        public event Action GradualOver;

        /// <summary>
        /// 移动
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        public void Move(Thickness from, Thickness to)
        {
            //创建Storyboard
            Storyboard storyboard = new Storyboard();

            // overMargin is where the first leg ends and backMargin is where the second leg ends.
            Thickness overMargin = new Thickness();
            Thickness backMargin = new Thickness();

            // If every side shrinks or stays equal, the stops are 15% and 3% of from. If any side
            // grows, the whole move takes the else branch, where the stops are 85% and 97% of to.
            if (from.Left >= to.Left && from.Top >= to.Top && from.Right >= to.Right && from.Bottom >= to.Bottom)
            {
                // Example: from (0,400,0,0) to 0 gives stops (0,60,0,0) and (0,12,0,0), so Top
                // goes 400, 60, 12, 0.
                overMargin = new Thickness(from.Left / 100 * 15, from.Top / 100 * 15, from.Right / 100 * 15, from.Bottom / 100 * 15);
                backMargin = new Thickness(from.Left / 100 * 3, from.Top / 100 * 3, from.Right / 100 * 3, from.Bottom / 100 * 3);
            }
            else
            {
                // Example: from 0 to (0,400,0,0) gives stops (0,340,0,0) and (0,388,0,0), so Top
                // goes 0, 340, 388, 400; each leg covers less distance in the same 0.1 s, which
                // reads as easing out.
                overMargin = new Thickness(to.Left / 100 * 85, to.Top / 100 * 85, to.Right / 100 * 85, to.Bottom / 100 * 85);
                backMargin = new Thickness(to.Left / 100 * 97, to.Top / 100 * 97, to.Right / 100 * 97, to.Bottom / 100 * 97);
            }


            //实例化ThicknessAnimation
            ThicknessAnimation animation_Over = new ThicknessAnimation();

            //指定开始值
            animation_Over.From = from;

            //指定结束值
            animation_Over.To = overMargin;

            //指定动画时长
            animation_Over.Duration = new Duration(
                TimeSpan.FromSeconds(0.1)
                );

            //指定要动画化的对象
            Storyboard.SetTarget(animation_Over, _ui);

            //指定控件的属性为Margin
            Storyboard.SetTargetProperty(animation_Over, new PropertyPath(Control.MarginProperty));



            //实例化ThicknessAnimation
            ThicknessAnimation animation_Over_Back = new ThicknessAnimation();

            //指定开始值
            animation_Over_Back.From = animation_Over.To;

            //指定结束值
            animation_Over_Back.To = backMargin;

            //指定动画时长
            animation_Over_Back.Duration = new Duration(
                TimeSpan.FromSeconds(0.1)
                );

            //指定动画开始时间
            animation_Over_Back.BeginTime = animation_Over.Duration.TimeSpan;

            //指定要动画化的对象
            Storyboard.SetTarget(animation_Over_Back, _ui);

            //指定控件的属性为Margin
            Storyboard.SetTargetProperty(animation_Over_Back, new PropertyPath(Control.MarginProperty));



            //实例化ThicknessAnimation
            ThicknessAnimation animation_Back = new ThicknessAnimation();

            //指定开始值
            animation_Back.From = animation_Over_Back.To;

            //指定结束值
            animation_Back.To = to;

            //指定动画时长
            animation_Back.Duration = new Duration(
                TimeSpan.FromSeconds(0.1)
                );

            //指定动画开始时间
            animation_Back.BeginTime = animation_Over_Back.BeginTime + animation_Over_Back.Duration.TimeSpan;

            //指定要动画化的对象
            Storyboard.SetTarget(animation_Back, _ui);

            //指定控件的属性为Margin
            Storyboard.SetTargetProperty(animation_Back, new PropertyPath(Control.MarginProperty));

            
            //添加到Storyboard
            storyboard.Children.Add(animation_Over);
            // The legs run one after another because their BeginTime values are chained at 0, 0.1
            // and 0.2 seconds, and each leg starts from the previous leg's end value.
            storyboard.Children.Add(animation_Over_Back);
            storyboard.Children.Add(animation_Back);

            //开始Storyboard
            storyboard.Completed += new EventHandler((sender, e) => {if(MoveOver != null) MoveOver();});
            // MoveOver fires once all three legs finish, about 0.3 s in; with the HoldEnd fill,
            // the animation keeps Margin at to.
            storyboard.Begin();
        }
            
        public event Action MoveOver;
    }
}
